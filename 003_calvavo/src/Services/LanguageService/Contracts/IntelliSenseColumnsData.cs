/*
 * Exposes one shared typed event instance, obtained by the method name
 * textDocument/intelliSenseColumnsData, for sending IntelliSenseColumnsDataEventParams payloads.
 */
using ZalraNia.Contract;

namespace ZalraNia.Services.LanguageService.Contracts
{
    public class IntelliSenseColumnsData
    {
        public static readonly
        EventStronglyTyped<IntelliSenseColumnsDataEventParams> Event = EventStronglyTyped<IntelliSenseColumnsDataEventParams>.GetInstance("textDocument/intelliSenseColumnsData");
    }
}
