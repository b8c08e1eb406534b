using ZalraNia.Services.Workspace.Contracts;
using System;

namespace ZalraNia.Services.LanguageService.Contracts
{
    /// <summary>
    /// Diagnostics lists every item reported for Uri in this one message.
    /// </summary>
    public class PublishDiagnosticParameters
    {
        /// <summary>
        /// The URI for which diagnostic information is reported.
        /// </summary>
        public string Uri { get; set; }

        /// <summary>
        /// An array of diagnostic information items.
        /// </summary>
        public Diagnostic[] Diagnostics { get; set; }
    }
}
