using System.Collections.Generic;
using OracleInternal.StatementsInfo;


namespace ZalraNia.Services.LanguageService.Contracts
{
    /// <summary>
    /// Contains scope specific items of a token in script
    /// </summary>
    public class StatementScopeItems
    {
        /// <summary>
        ///Tables matched from scope resolution
        /// </summary>
        public List<ParsedTable> Tables { get; set; }

        /// <summary>
        /// Objects matched from scope resolution
        /// </summary>
        public List<IParsedObject> MatchedObjects { get; set; }

        /// <summary>
        /// Tokens matched from scope resolution
        /// </summary>
        public List<TokenRequestResponse> MatchedTokens { get; set; }
     
        /// <summary>
        /// ParsedName for the token
        /// </summary>
        public string ParentName { get; set; }

        /// <summary>
        /// Schema of the token
        /// </summary>
        public string SchemaName { get; set; }

        /// <summary>
        /// Flag to suggest if a token matched any scope or not
        /// </summary>
        public bool MatchFound { get; set; }

        /// <summary>
        /// Only MatchedObjects is created here; Tables and MatchedTokens stay null until a lookup
        /// assigns them. Scope lookups also set Tables back to null once an exact table or alias
        /// match is found, so readers must check it for null.
        /// </summary>
        public StatementScopeItems()
        {
            MatchFound = false;
            MatchedObjects = new List<IParsedObject>();

        }
    }

    /// <summary>
    /// Parsed Object data structure
    /// </summary>
    public class ParsedObject
    {
        public OracleInternal.StatementsInfo.ParsedObjectType ParsedObjectType { get; set; }

        public string Schema { get; set; }

        public string Parent { get; set; }

        public string Name { get; set; }
    }
}
