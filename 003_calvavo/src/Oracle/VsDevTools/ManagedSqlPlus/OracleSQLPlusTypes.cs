using System;

namespace Oracle.VsDevTools.ManagedSqlPlus
{
    /// <summary>
    /// Statement class of a parsed command.
    /// </summary>
    public enum OracleSQLPlusStmtType
    {
        /// <summary>
        /// Values follow declaration order from 0, so default(OracleSQLPlusStmtType) is
        /// G_C_UNKNOWN.
        /// </summary>
        G_C_UNKNOWN,
        G_C_SQL,
        G_C_PLSQL,
        G_C_SQLPLUS,
        G_C_COMMENT,
        G_C_MULTILINECOMMENT,
        G_C_OLDCOMMENT,
        G_C_USERDEFINED,
        /// <summary>SQL*Plus command standing for an embedded SQL statement</summary>
        SPTESQL = G_C_SQL
    }

    /// <summary>
    /// Statement subclass (identity) of a parsed command.
    /// </summary>
    public enum OracleSQLPlusStmtSubType
    {
        /// <summary>
        /// Values follow declaration order, so default is G_S_UNKNOWN. A member inserted mid-list
        /// renumbers everything after it.
        /// </summary>
        G_S_UNKNOWN,
        // SQL
        G_S_SELECT, G_S_WITH, G_S_INSERT, G_S_UPDATE, G_S_DELETE, G_S_MERGE, G_S_ALTER, G_S_DROP, G_S_TRUNCATE, G_S_ANALYZE,
        G_S_GRANT, G_S_REVOKE, G_S_COMMIT, G_S_ROLLBACK, G_S_SAVEPOINT, G_S_LOCK, G_S_COMMENT, G_S_RENAME, G_S_AUDIT, G_S_NOAUDIT,
        G_S_EXPLAIN, G_S_PURGE, G_S_FLASHBACK, G_S_CALL, G_S_SET_CONSTRAINT, G_S_SET_ROLE, G_S_SET_TRANSACTION,
        G_S_CREATE_TABLE, G_S_CREATE_VIEW, G_S_CREATE_INDEX, G_S_CREATE_SEQUENCE, G_S_CREATE_SYNONYM, G_S_CREATE_USER, G_S_CREATE_ROLE,
        G_S_CREATE_UNKNOWN,
        // PL/SQL
        G_S_BEGIN, G_S_DECLARE, G_S_PLSQLLABEL, G_S_CREATE_FUNCTION, G_S_CREATE_PROCEDURE, G_S_CREATE_PACKAGE_HEADER,
        G_S_CREATE_PACKAGE_BODY, G_S_CREATE_TRIGGER, G_S_CREATE_TYPE, G_S_CREATE_TYPE_BODY, G_S_CREATE_JAVA, G_S_CREATE_LIBRARY,
        // comments and terminators
        G_S_COMMENT_SQL, G_S_COMMENT_PLUS, G_S_SQLTERMINATOR_CHAR, G_S_BLOCKTERMINATOR_CHAR, G_S_COMPOUND_STATEMENT,
        // SQL*Plus
        G_S_ACCEPT, G_S_AT, G_S_ATNESTED, G_S_START, G_S_CONNECT, G_S_DISCONNECT, G_S_COMPUTE, G_S_DEFINE, G_S_UNDEFINE,
        G_S_DESCRIBE, G_S_EXECUTE, G_S_EXIT, G_S_INPUT, G_S_PROMPT, G_S_PWORD, G_S_PRINT, G_S_RUN, G_S_LIST, G_S_CHANGE,
        G_S_SPOOL, G_S_VARIABLE, G_S_WHENEVER, G_S_XQUERY, G_S_REMARK, G_S_SHOW, G_S_HOST, G_S_CLEAR, G_S_COLUMN, G_S_BREAK,
        // SET
        G_S_SET, G_S_SET_UNKNOWN, G_S_SET_SQLTERMINATOR, G_S_SET_BLOCKTERMINATOR, G_S_SET_SQLPREFIX, G_S_SET_SQLBLANKLINES,
        G_S_SET_CMDSEP, G_S_SET_DEFINE, G_S_SET_ESCAPE, G_S_SET_CONCAT, G_S_SET_COLSEP, G_S_SET_HEADING, G_S_SET_FEEDBACK,
        G_S_SET_LINESIZE, G_S_SET_LONG, G_S_SET_LOBOFFSET, G_S_SET_MARKUP, G_S_SET_NULL, G_S_SET_RECSEP, G_S_SET_UNDERLINE,
        G_S_SET_INSTANCE, G_S_SET_WORKSHEETNAME, G_S_SET_SERVEROUTPUT, G_S_SET_ECHO, G_S_SET_TERMOUT, G_S_SET_VERIFY,
        G_S_SET_PAGESIZE, G_S_SET_TIMING,
        /// <summary>embedded SQL DML run by a SQL*Plus command</summary>
        SSPcESQLDML = G_S_SELECT
    }

    /// <summary>
    /// Kind of result a command gives.
    /// </summary>
    internal enum OracleSQLPlusStmtResultType
    {
        /// <summary>
        /// This is the default value of the enum.
        /// </summary>
        G_R_UNKNOWN,
        G_R_NONE,
        G_R_QUERY,
        G_R_DML,
        G_R_DDL,
        G_R_PLSQL,
        G_R_SQLPLUS
    }

    /// <summary>
    /// Quote state while splitting a line into tokens.
    /// </summary>
    internal enum OracleSQLPlusState
    {
        NORM,
        INQUOTE,
        INDOUBLEQUOTE
    }

    /// <summary>
    /// Whether the parser only splits a script or also runs what it must run while reading (SQLPREFIX lines).
    /// </summary>
    internal enum WorkingMode
    {
        Parse,
        ParseAndExecute
    }

    /// <summary>
    /// Whether a script argument is a file path or the script text.
    /// </summary>
    internal enum ScriptSourceType
    {
        File,
        Text
    }

    /// <summary>
    /// Options of a parse.
    /// </summary>
    internal class StatementParseOptions
    {
        /// <summary>Keep the continuation hyphen and line break of SQL*Plus lines instead of joining them</summary>
        public bool KeepHyphen { get; set; }

        /// <summary>Ends a statement that has no terminator with ; (SQL) or / (PL/SQL) when it is taken out to run</summary>
        public bool AppendSemicolon { get; set; }

        /// <summary>The statement at a caret also checks the columns of its first and last lines</summary>
        public bool CheckColumn { get; set; }
    }

    /// <summary>
    /// What WHENEVER SQLERROR/OSERROR and EXIT do with the transaction.
    /// </summary>
    internal enum OracleSQLPlusWheneverCommandAction
    {
        NONE,
        COMMIT,
        ROLLBACK
    }

    internal static class OracleSQLPlusConstants
    {
        public const char SPACE = ' ';
        /// <summary>
        /// Always CRLF, whatever the platform, unlike Environment.NewLine.
        /// </summary>
        public const string NEW_LINE = "\r\n";
        public const string SLASH_N = "\n";
        public static readonly char[] SEPRATOR_CHARS = { ' ', '\t', '\r', '\n' };
        public const string COLON = ":";
        public const string FUNCTION = "FUNCTION";
        public const string PROCEDURE = "PROCEDURE";
        public const string LABEL = "LABEL";
        public const string OF = "OF";
        public const string ON = "ON";
        public const string COMPUTE = "COMPUTE";
        public const string EMPTYGUID = "00000000-0000-0000-0000-000000000000";
        public const string ImplicitResultSetName = "ResultSet";
        public const string CONNECTED = "Connected.";
        /// <summary>
        /// Takes the count as {0}. NO_ROWS_SELECTED has no placeholder and is meant for a count of
        /// zero.
        /// </summary>
        public const string ONE_ROW_SELECTED = "{0} row selected.";
        public const string NO_OF_ROWS_SELECTED = "{0} rows selected.";
        public const string NO_ROWS_SELECTED = "no rows selected";
        public const string Optional_Param_True = "true";
        public const string Optional_Param_False = "false";
        public const string USER_NAME_PROMPT = "Enter user-name: ";
        public const string PASSWORD_PROMPT = "Enter password: ";
        public const string USERNAME_VARIABLE_NAME = "USERNAME";
        public const string PWORD_VARIABLE_NAME = "PASSWORD";
    }

    internal enum OracleSQLPlusErrorCode
    {
        UNKNOWN_COMMAND_IGNORED,
        UNKNOWN_COMMAND_BEGINNING_IGNORED,
        UNSUPPORTED_COMMAND,
        CONNECT_COMMAND_SYNTAX_ERROR,
        ComputeONOFAlreadySpecified,
        MissingColsForONOFFKeyword,
        MissingONKeyword,
        NoComputeFunctions,
        ONOFFKeyword,
        UnKnownComputeOption
    }

    internal class OracleSQLPlusException : Exception
    {
        /// <summary>
        /// The code lets callers act on the error kind without parsing the message text.
        /// </summary>
        public OracleSQLPlusException(OracleSQLPlusErrorCode errorCode, string message) : base(message)
        {
            ErrorCode = errorCode;
        }

        public OracleSQLPlusErrorCode ErrorCode { get; }
    }

    /// <summary>
    /// Builds the SQL*Plus exceptions with their SQL*Plus style messages.
    /// </summary>
    internal static class OracleSQLPlusExceptionFactory
    {
        private static string GetMessage(OracleSQLPlusErrorCode errorCode)
        {
            switch (errorCode)
            {
                case OracleSQLPlusErrorCode.UNKNOWN_COMMAND_IGNORED:
                    return "SP2-0042: unknown command \"{0}\" - rest of line ignored.";
                case OracleSQLPlusErrorCode.UNKNOWN_COMMAND_BEGINNING_IGNORED:
                    return "SP2-0734: unknown command beginning \"{0}...\" - rest of line ignored.";
                case OracleSQLPlusErrorCode.UNSUPPORTED_COMMAND:
                    return "SP2-0804: command \"{0}\" is not supported.";
                case OracleSQLPlusErrorCode.CONNECT_COMMAND_SYNTAX_ERROR:
                    // The braces in this usage text are not placeholders. Raise this code without
                    // args, because string.Format rejects "{logon|/|proxy}".
                    return "SP2-0306: Invalid option.\nUsage: CONN[ECT] [{logon|/|proxy} [AS {SYSOPER|SYSDBA|SYSASM|SYSBACKUP|SYSDG|SYSKM|SYSRAC}] [edition=value]]";
                case OracleSQLPlusErrorCode.ComputeONOFAlreadySpecified:
                    return "SP2-0083: Warning: {0} keyword specified more than once.";
                case OracleSQLPlusErrorCode.MissingColsForONOFFKeyword:
                    return "SP2-0084: COMPUTE ... {0} needs a list of columns.";
                case OracleSQLPlusErrorCode.MissingONKeyword:
                    return "SP2-0085: COMPUTE needs the ON keyword.";
                case OracleSQLPlusErrorCode.NoComputeFunctions:
                    return "SP2-0082: no COMPUTE functions requested.";
                case OracleSQLPlusErrorCode.ONOFFKeyword:
                    return "SP2-0081: ON or OF keyword expected.";
                // Any code without its own case, including ones added later, falls through to the
                // COMPUTE option message.
                default:
                    return "SP2-0158: unknown COMPUTE option \"{0}\".";
            }
        }

        public static OracleSQLPlusException GetException(OracleSQLPlusErrorCode errorCode, object[] args = null)
        {
            string message = GetMessage(errorCode);
            // With null args, placeholders such as {0} stay in the text literally. Fewer args than
            // placeholders throws FormatException.
            return new OracleSQLPlusException(errorCode, args == null ? message : string.Format(message, args));
        }
    }
}
