using System.Collections.Generic;
using System.Text;

namespace Oracle.VsDevTools.ManagedSqlPlus
{
    /// <summary>
    /// A command parsed from a script: SQL, PL/SQL, SQL*Plus or a comment.
    /// </summary>
    internal interface OracleSQLPlusISQLCommand
    {
        /// <summary>
        /// The parser gives every command a new GUID string when it reads it, so parsing the same
        /// text twice yields different ids.
        /// </summary>
        string Id { get; set; }
        OracleSQLPlusStmtType StmtType { get; set; }
        OracleSQLPlusStmtSubType StmtSubType { get; set; }
        OracleSQLPlusStmtSubType StmtId { get; set; }
        bool CreatePLSQLCmd { get; }
        OracleSQLPlusStmtResultType StmtResultType { get; set; }
        string OrigSQL { get; set; }
        string SQLOrig { get; set; }
        string ModifiedSQL { get; set; }
        string Sql { get; set; }
        string DisplaySQL { get; set; }
        string StatementTerminator { get; set; }
        string ObjectType { get; set; }
        int StartLine { get; set; }
        int EndLine { get; set; }
        int StartColumn { get; set; }
        int EndColumn { get; set; }
        int AbsoluteStartLine { get; set; }
        int AbsoluteStartColumn { get; set; }
        bool CanExecute { get; set; }
        bool NestedCommand { get; set; }
        /// <summary>
        /// The parser sets this when a line of the command holds a substitution variable, or when
        /// the subtype is one that asks for input, such as ACCEPT, CONNECT or START.
        /// </summary>
        bool IsUserInputNeeded { get; set; }
        bool BatchCommandOutput { get; }
        bool IsComment { get; }
        ZalraNia.Services.ScriptExecutionService.Contracts.ScriptExecutionMessageType Type { get; set; }
        IList<BindVar> Binds { get; set; }
        /// <summary>
        /// One entry per line of the command text, in order, pairing the line with the substitution
        /// variables found on it. A line with none still gets an entry, as does every line when SET
        /// DEFINE is off.
        /// </summary>
        List<KeyValuePair<string, List<OracleSQLPlusSubstitutionVariable>>> substitutionVariables { get; set; }
        Oracle.Tools.Shared.Stackparser.QueryInfo LinkQueryInfo { get; set; }
        StringBuilder ResultsToShowAfterCommandStatusOutput { get; }
        IReadOnlyList<IOutputItem> OutputMessages { get; }
        void AddOutputMessages(IOutputItem outputItem);
        void ClearOutputMessages();
        object getProperty(string key);
        void setProperty(string key, object value);
        void PreExecute(OracleSQLPlusSession session);
        OracleSQLPlusIResultContainer Execute(OracleSQLPlusSession session);
        void PostExecute(OracleSQLPlusSession session, OracleSQLPlusIResultContainer result);
    }
}
