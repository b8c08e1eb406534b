/*
 * Binds the textDocument/rebuildIntelliSenseOnReconnect method name to a typed event whose
 * parameters carry a single value, an owner URI string.
 */
using ZalraNia.Contract;

namespace ZalraNia.Services.LanguageService.Contracts
{
    public class rebuildIntelliSenseOnReconnectEvent
    {
        public static readonly EventStronglyTyped<rebuildIntelliSenseOnReconnectEventParams> Event
           = EventStronglyTyped<rebuildIntelliSenseOnReconnectEventParams>.GetInstance("textDocument/rebuildIntelliSenseOnReconnect");
    }
    public class rebuildIntelliSenseOnReconnectEventParams
    {
        public string OwnerUri { get; set; }
    }
}
