namespace ZalraNia.Utilities
{
    internal static class Utilities
    {
        /// <summary>
        /// The key of a script run: its document and the execution id the client gave it.
        /// </summary>
        internal static string GetUniqueRunId(string ownerUri, string executionId)
        {
            // Document "a.sql" with execution id "7" gives "a.sql::7".
            return ownerUri + "::" + executionId;
        }
    }
}
