/*
 * Declares the parameters, the response and the typed request for the
 * intelliSense/statementContextRequest method. A caller sends a file URI, a position given as line
 * and column plus an offset, and a provider type. The response carries whether the token is an
 * identifier, the token information, and the scope items resolved for it.
 */
using ZalraNia.Contract;

namespace ZalraNia.Services.LanguageService.Contracts
{
    public class StatementContextRequestParams
    {
        public string FileUri { get; set; }

        public int Line { get; set; }

        public int Column { get; set; }

        public IntellisenseProviderType ProviderType { get; set; }

        public int Offset { get; set; }
    }

    public class StatementContextResponse
    {
        public bool IsIdentifier { get; set; }

        public TokenRequestResponse TokenInfo { get; set; }

        public StatementScopeItems ScopeItems { get; set; }
    }

    /// <summary>
    /// Definition of the statement context end point.
    /// </summary>
    public class StatementContextRequest
    {
        /// <summary>
        /// Type for Statement Context Request
        /// </summary>
        public static readonly
            RequestStronglyTyped<StatementContextRequestParams, StatementContextResponse> Type =
            RequestStronglyTyped<StatementContextRequestParams, StatementContextResponse>.GetInstance("intelliSense/statementContextRequest");
    }
}
