using ZalraNia.Services.Workspace.Contracts;
using System;

namespace ZalraNia.Services.LanguageService.Contracts
{
    /// <summary>
    /// Severity is a non-nullable enum, so an unset Severity still holds the enum's default value;
    /// only Code can be null. RelatedInformation holds a single entry, not a list.
    /// </summary>
    public class Diagnostic
    {
        /// <summary>
        /// The range at which the message applies.
        /// </summary>
        public ZalraNia.Services.Workspace.Contracts.Range Range { get; set; }

        /// <summary>
        /// The diagnostic's severity. Can be omitted. If omitted it is up to the
        /// client to interpret diagnostics as error, warning, info or hint.
        /// </summary>
        public DiagnosticSeverity Severity { get; set; }

        /// <summary>
        /// The diagnostic's code, which usually appear in the user interface.
        /// </summary>
        public int? Code { get; set; }


        /// <summary>
        /// A human-readable string describing the source of this
        /// diagnostic, e.g. 'typescript' or 'super lint'.
        /// </summary>
        public string Source { get; set; }

        /// <summary>
        /// The diagnostic's message.
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Related diagnostic information, e.g. when symbol-names within
        /// a scope collide all definitions can be marked via this property.
        /// </summary>
        public DiagnosticRelatedInformation RelatedInformation { get; set; }
    }

    /// <summary>
    /// Ties a Diagnostic's message to a further Location besides its own Range.
    /// </summary>
    public class DiagnosticRelatedInformation
    {
        /// <summary>
        /// The location of this related diagnostic information.
        /// </summary>
        public ZalraNia.Services.Workspace.Contracts.Location Location { get; set; }

        /// <summary>
        /// The message of this related diagnostic information.
        /// </summary>
        public string Message { get; set; }
    }
}
