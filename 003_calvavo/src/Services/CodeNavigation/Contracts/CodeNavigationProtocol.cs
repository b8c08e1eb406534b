using System.Collections.Generic;
using ZalraNia.Contract;
using ZalraNia.ManagedSqlPlus;
using ZalraNia.Services.LanguageService;
using ZalraNia.Services.ScriptExecutionService.Contracts;
using Oracle.Tools.Shared.DataModel;
using Oracle.Tools.Shared.Stackparser;
using Oracle.VsDevTools.ManagedSqlPlus;
using ZalraNia.ManagedSqlPlus;

namespace ZalraNia.Services.CodeNavigation.Contracts
{
    /// <summary>
    /// Symbol information request params
    /// </summary>
    public class SymbolInformationRequestParam
    {
        public string OwnerUri { get; set; }
    }

    /// <summary>
    /// Method param representation
    /// </summary>
    public class MethodParam
    {
        /// <summary>
        /// All arguments are optional. A null type leaves DBDataType empty, and GetObjectName is
        /// not called.
        /// </summary>
        public MethodParam(string name = "", DbObjectName type=null, string direction="")
        {
            Name = name;
            DataType = type;
            // DBDataType is computed once here. Setting DataType later does not refresh it.
            DBDataType = type != null? type.GetObjectName(true):string.Empty;
            Direction = direction;
            DerivedDataType = false;
            QuoteNeeded = false;
            // Parameters start out as required. Optional holds a string constant, not a bool.
            Optional = OracleSQLPlusConstants.Optional_Param_False;
        }
        public string Name { get; set; }
        public DbObjectName DataType { get; set; }
        public string DBDataType { get; set; }
        public string Direction { get; set; }
        public bool DerivedDataType { get; set; }
        public bool QuoteNeeded { get; set; }

        public ScriptSelection Scope { get; set; }
        public string Optional { get; set; }
    }

    /// <summary>
    /// Represents Symbol information response
    /// </summary>
    public class SymbolInformationResponse
    {
        /// <summary>
        /// SymbolParams stays null until a parser fills it, so readers must check for null before
        /// iterating.
        /// </summary>
        public SymbolInformationResponse()
        {
            QuoteNeeded = false;
            SymbolParams = null;
            LocalObjectType = LocalSymbolType.None;
            DataType = null;
            IsParent = false;
        }

        /// <summary>
        /// Symbol name
        /// </summary>
        public string ObjectName { get; set; }

        /// <summary>
        /// Is plsql qualifier needed for symbol object name
        /// </summary>
        public bool QuoteNeeded { get; set; }

        /// <summary>
        /// Format for display name
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// Object Type name(Ex: procedure, etc)
        /// </summary>
        public string ObjectTypeName { get; set; }

        /// <summary>
        /// Local symbol definition Type name
        /// </summary>
        public LocalSymbolType LocalObjectType { get; set; }

        /// <summary>
        /// For variables, subTypes and functions, datatype of the symbol is specified.
        /// </summary>
        public DbObjectName DataType { get; set; }
        
        /// <summary>
        /// Direction of symbol like IN/OUT/INOUT
        /// </summary>
        public string Direction { get; set; }

        /// <summary>
        /// start line of symbol parse, useful if peek symbol def is supported.
        /// </summary>
        public int StartLine { get; set; }
        
        /// <summary>
        /// End line of symbol parse, useful if peek symbol def is supported.
        /// </summary>
        public int EndLine { get; set; }

        /// <summary>
        /// Method params if the symbol is a method
        /// </summary>
        public List<MethodParam> SymbolParams { get; set; }

        public ScriptSelection Scope { get; set; }

        public bool IsParent { get; set; }
    }

    /// <summary>
    /// Represents Nexted Symbols response structure.
    /// </summary>
    public class NestedSymbols
    {
        /// <summary>
        /// Bundles the collected symbols with a token index. The method parameter list is optional
        /// and defaults to null.
        /// </summary>
        public NestedSymbols(List<SymbolInformationResponse> symbolInformation, int lastTokenIndex, List<MethodParam> symbolParams = null)
        {
            this.symbolInformation = symbolInformation;
            this.lastTokenIndex = lastTokenIndex;
            this.symbolParams = symbolParams;
        }

        /// <summary>
        /// These lower-case property names are the member names callers see. Renaming them changes
        /// that contract.
        /// </summary>
        public List<SymbolInformationResponse> symbolInformation { get; set; }

        public int lastTokenIndex { get; set; }

        public List<MethodParam> symbolParams { get; set; }

    }
}
