/*
 * Defines the typed request and event contracts that the editor client and the language service
 * exchange for SQL and PL/SQL IntelliSense. Each static holder class binds a method name such as
 * "intelliSense/getTokens" to its parameter and result types through RequestStronglyTyped or
 * EventStronglyTyped. TokenRequestParameter carries the editor URI and cursor position in.
 * TokenRequestResponse carries back the tokens found before the caret, the aliases in scope and
 * how the statement was classified. FetchSubObjectRequestParameter is shared by three fetch
 * requests that differ only in their result types, and the event parameter classes carry an owner
 * URI and schema with object, schema, column or synonym lists.
 */
using ZalraNia.Contract;
using ZalraNia.Services.ScriptExecutionService;
using ZalraNia.Services.ScriptExecutionService.Contracts;
using ZalraNia.Services.Workspace.Contracts;
using Oracle.Management.Omo;
using Oracle.Tools.Shared.Intellisense;
using Oracle.VsDevTools.ManagedSqlPlus;
using OracleInternal.StatementsInfo;

using System;
using System.Collections.Generic;

namespace ZalraNia.Services.LanguageService.Contracts
{
    /// <summary>
    /// Result of both token requests. The constructor gives every member a defined default, so a
    /// response that is only partly filled still has no null AliasInfo and carries the UNKNOWN
    /// statement types.
    /// </summary>
    public class TokenRequestResponse
    {
        public string Token3 { get; set; }

        public string Token2 { get; set; }

        public string Token1 { get; set; }

        /// <summary>
        /// Each raw token Token1 to Token3 has a DB-formatted counterpart here, and the constructor
        /// starts all six as null.
        /// </summary>
        public string DBFormattedToken3 { get; set; }

        public string DBFormattedToken2 { get; set; }

        public string DBFormattedToken1 { get; set; }

        public string ParameterToken { get; set; }

        public string DBLink { get; set; }

        public int CommaCount { get; set; }

        public List<string> ParamList { get; set; }

        public TokenTerminator TokenTerminator { get; set; }

        public AliasInfo AliasInfo { get; set; }

        public OracleSQLPlusStmtSubType StmtSubType { get; set; }

        public OracleSQLPlusStmtType StmtType { get; set; }

        public bool CtrlSpaceKeyPressed { get; set; }
        /// <summary>
        /// Holds the statement context at the cursor as found by
        /// oracleAutoCompletionHelper.getAliasesAndStamentContext.
        /// </summary>
        public StatementContext StmtContext { get; set; }

        public TokenRequestResponse()
        {
            TokenTerminator = TokenTerminator.None;
            Token3 = null;
            Token2 = null;
            Token1 = null;
            DBLink = null;             
            CommaCount = 0;
            DBFormattedToken3 = null;
            DBFormattedToken2 = null;
            DBFormattedToken1 = null;
            // A new AliasInfo creates both of its alias lists, so consumers can iterate them
            // without a null check.
            AliasInfo = new AliasInfo();
            StmtSubType = OracleSQLPlusStmtSubType.G_S_UNKNOWN;
            CtrlSpaceKeyPressed = false;
            // This is the same (StatementContext)(-1) value that the helper's statement-context
            // lookup returns when it finds no context, so callers can compare against it.
            StmtContext = (StatementContext)(-1);
            StmtType = OracleSQLPlusStmtType.G_C_UNKNOWN;
        }
    }

    /// <summary>
    /// Classifies the character or situation that ends the text before the caret, as given in each
    /// member's summary.
    /// </summary>
    public enum TokenTerminator
    {
        // Keep the definition in order - None is 0, DotBefore is 1 and
        // SpaceBefore is 2. The code relies on the contiguity.
        None = 0,

        /// <summary>
        /// '.'.
        /// </summary>
        DotBefore = 1,

        /// <summary>
        /// ' '.
        /// </summary>
        SpaceBefore = 2,

        /// <summary>
        /// ')'.
        /// </summary>
        RightParen = 3,

        /// <summary>
        /// ','.
        /// </summary>
        Comma = 4,

        /// <summary>
        /// '('.
        /// </summary>
        LeftParen = 5,

        /// <summary>
        /// the text before the caret ends with '.'.
        /// </summary>
        EndWithDOT = 6,

        /// <summary>
        /// no method name before the open parenthesis.
        /// </summary>
        EndForSignatureProvider = 7,
    };


    /// <summary>
    /// Input to both token requests. The helper subtracts the command's start line from Line, and
    /// it treats Column as one past the character at the cursor.
    /// </summary>
    public class TokenRequestParameter
    {

        /// <summary>
        /// Gets or sets the URI for this editor.
        /// </summary>
        public string URI { get; set; }

        /// <summary>
        /// Gets or sets the current line number for the cursor in the editor
        /// </summary>
        public int Line { get; set; }

        /// <summary>
        /// Gets or sets the current column number for the cursor in the editor
        /// </summary>
        public int Column { get; set; }

        public TokenSource Source { get; set; }

        public bool IsTokenSpaceKey { get; set; }

        public ScriptExecutionRequestParams ScriptExecuteParams { get; set; }

    }


    /// <summary>
    /// Shares its parameter and result types with MethodParameterTokenRequest and differs from it
    /// only in the method name.
    /// </summary>
    public class IntelliSenseTokenRequest
    {
        public static readonly
            RequestStronglyTyped<TokenRequestParameter, TokenRequestResponse> Request =
                    RequestStronglyTyped<TokenRequestParameter, TokenRequestResponse>.GetInstance("intelliSense/getTokens");
    }

    public class IntelliSenseFetchMultipleObjectsRequest
    {
        public static readonly
           RequestStronglyTyped<FetchMultipleObjectsRequestParameter, List<CompletionItem>> Request =
                   RequestStronglyTyped<FetchMultipleObjectsRequestParameter, List<CompletionItem>>.GetInstance("intelliSense/fetchMultipleobjects");
    }

    public class IntelliSenseFetchSubObjectRequest
    {
        public static readonly
           RequestStronglyTyped<FetchSubObjectRequestParameter, List<CompletionItem>> Request =
                   RequestStronglyTyped<FetchSubObjectRequestParameter, List<CompletionItem>>.GetInstance("intelliSense/fetchSubobjects");
    }

    public class MethodParameterTokenRequest
    {
        public static readonly
            RequestStronglyTyped<TokenRequestParameter, TokenRequestResponse> Request =
                    RequestStronglyTyped<TokenRequestParameter, TokenRequestResponse>.GetInstance("methodParameter/getTokens");
    }

    /// <summary>
    /// Uses the same parameter as the sub-object fetch but returns a single OracleSubObjectInfo
    /// instead of a list of completion items.
    /// </summary>
    public class IntelliSenseFetchPublicSynonymSubObjectRequest
    {
        public static readonly
           RequestStronglyTyped<FetchSubObjectRequestParameter, OracleSubObjectInfo> Request =
                   RequestStronglyTyped<FetchSubObjectRequestParameter, OracleSubObjectInfo>.GetInstance("intelliSense/fetchSynonymSubobjects");
    }

    /// <summary>
    /// Shared parameter of the sub-object, synonym sub-object and schema-objects requests. Per its
    /// summary, SchemaName applies to the sub-object fetch.
    /// </summary>
    public class FetchSubObjectRequestParameter
    {
        /// <summary>
        /// Object name
        /// <value>ObjectName</value>
        /// </summary>
        public string ObjectName { get; set; }

        /// <summary>
        /// Schema - only for fetchSubObject
        /// <value>SchemaName</value>
        /// </summary>
        public string SchemaName { get; set; }

        /// <summary>
        /// Object Type. It will be used to fetch subobjects.
        /// <value>ObjectType</value>
        /// </summary>
        public SchemaObjectType ObjectType { get; set; }

        /// <summary>
        /// URI. It will be used to fetch subobjects.
        /// <value>uri</value>
        /// </summary>
        public string URI { get; set; }

        /// <summary>
        /// ChildObject Name
        /// <value>ChildObjectName</value>
        /// </summary>
        public string ChildObjectName { get; set; }
    }

    /// <summary>
    /// Sends the shared sub-object parameter and gets back only an int.
    /// </summary>
    public class IntelliSenseFetchObjectsForSchema
    {
        public static readonly
           RequestStronglyTyped<FetchSubObjectRequestParameter, int> Request =
                   RequestStronglyTyped<FetchSubObjectRequestParameter, int>.GetInstance("intelliSense/fetchObjectsForSchema");
    }
    public class IntelliSenseAllObjectsDataEventParams
    {
        public string OwnerUri { get; set; }
        public List<AllObjectsData> ObjectList { get; set; }
        public string Schema { get; set; }
    }
    public class IntelliSenseSchemaListEventParams
    {
        public string OwnerUri { get; set; }
        public List<string> SchemaList { get; set; }
        public string Schema { get; set; }
    }

    public class IntelliSenseAllObjectsData
    {
        public static readonly
        EventStronglyTyped<IntelliSenseAllObjectsDataEventParams> Event = EventStronglyTyped<IntelliSenseAllObjectsDataEventParams>.GetInstance("textDocument/intelliSenseAllObjectsData");
    }
    public class IntelliSenseSchemaList
    {
        public static readonly
        EventStronglyTyped<IntelliSenseSchemaListEventParams> Event = EventStronglyTyped<IntelliSenseSchemaListEventParams>.GetInstance("textDocument/intelliSenseSchemaList");
    }

    /// <summary>
    /// Has the same owner URI and schema fields as the other event parameters, plus the ConnUser
    /// flag that goes with the column list.
    /// </summary>
    public class IntelliSenseColumnsDataEventParams
    {
        public string OwnerUri { get; set; }
        public List<Oracle.Tools.Shared.Intellisense.AllColumnData> ColumnList { get; set; }
        public string Schema { get; set; }
        public bool ConnUser { get; set; }
    }
    public class IntelliSensePublicSynonymsDataEventParams
    {
        public string OwnerUri { get; set; }
        public List<Oracle.Tools.Shared.Intellisense.SynonymData> PublicSynonymList { get; set; }
        public string Schema { get; set; }
    }

}
