namespace Oracle.Tools.Shared.QueryContainer
{
    /// <summary>
    /// SQL used by the explorer's code object helpers
    /// </summary>
    public static class ExplorerSqlContainer
    {
        /// <summary>
        /// Compile errors of a unit (:NAME, :TYPE, :SCHEMA); with bFetchAll also those of its body (:TYPE1)
        /// </summary>
        public static string GetSrcTypeErrorsSQL(bool bFetchAll)
        {
            // :TYPE1 is bound only when bFetchAll is set. Rows come ordered by TYPE then SEQUENCE,
            // and the lines are joined with CRLF.
            return "SELECT  TYPE, SEQUENCE, LINE, POSITION, TEXT, ATTRIBUTE, MESSAGE_NUMBER\r\nFROM    ALL_ERRORS\r\nWHERE   NAME = :NAME\r\nAND     " +
                (bFetchAll ? "(TYPE = :TYPE OR TYPE = :TYPE1)" : "TYPE = :TYPE") +
                "\r\nAND     OWNER = :SCHEMA\r\nORDER BY TYPE, SEQUENCE";
        }
    }
}
