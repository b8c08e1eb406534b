using ZalraNia.Contract;
using System;

namespace ZalraNia.Services.LanguageService.Contracts
{
    /// <summary>
    /// Fields use lower-case names, unlike the property-based contracts around them; any rename
    /// changes the member names this payload carries.
    /// </summary>
    public class DidChangeLangServiceParameters
    {
        public string uri;
        public string language;
        public string langServiceChosen;
    }
    public class IntellisenseReadyParameters
    {
        /// <summary>
        /// Gets or sets the URI for this editor.
        /// </summary>
        public string Uri { get; set; }
        /// <summary>
        /// Gets or sets the schema against which the Intellisense is get built.
        /// </summary>
        public string Schema { get; set; }
    }
    public class RebuildIntelliSenseParameters
    {
        /// <summary>
        /// Gets or sets the URI for this editor.
        /// </summary>
        public string Uri { get; set; }    
    }

    public class ClearIntelliSenseParameters
    {
        /// <summary>
        /// Gets or sets the URI for this editor.
        /// </summary>
        public string Uri { get; set; }
    }

    public class RebuildIntelliSenseEvent
    {
        /// <summary>
        /// The string passed to GetInstance identifies the event to the other side. Renaming the
        /// class leaves it unchanged, but editing the string does not.
        /// </summary>
        public static readonly
        EventStronglyTyped<RebuildIntelliSenseParameters> Event = EventStronglyTyped<RebuildIntelliSenseParameters>.GetInstance("textDocument/rebuildIntelliSense");       
    }

    public class ClearIntelliSenseEvent
    {
        /// <summary>
        /// Registered as clearIntelliSenseCache, not clearIntelliSense; listeners match on this
        /// string, not on the class name.
        /// </summary>
        public static readonly
        EventStronglyTyped<ClearIntelliSenseParameters> Event = EventStronglyTyped<ClearIntelliSenseParameters>.GetInstance("textDocument/clearIntelliSenseCache");
    }

    public class LanguageServiceChangedNotification
    {
        /// <summary>
        /// Both sides must use this string exactly as written.
        /// </summary>
        public static readonly
        EventStronglyTyped<DidChangeLangServiceParameters> Event = EventStronglyTyped<DidChangeLangServiceParameters>.GetInstance("connection/languageServicechanged");
    }
    public class IntelliSenseReadyEvent
    {
        public static readonly
        EventStronglyTyped<IntellisenseReadyParameters> Event = EventStronglyTyped<IntellisenseReadyParameters>.GetInstance("textDocument/intelliSenseReady");
    }       

}
