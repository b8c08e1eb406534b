/*
 * Provides a single static typed event, looked up by the method name
 * textDocument/intelliSensePublicSynonymsData, that carries
 * IntelliSensePublicSynonymsDataEventParams payloads.
 */
using ZalraNia.Contract;

namespace ZalraNia.Services.LanguageService.Contracts
{
    public class IntelliSensePublicSynonymsData
    {
        public static readonly EventStronglyTyped<IntelliSensePublicSynonymsDataEventParams> 
        Event = EventStronglyTyped<IntelliSensePublicSynonymsDataEventParams>.GetInstance("textDocument/intelliSensePublicSynonymsData");
    }
}
