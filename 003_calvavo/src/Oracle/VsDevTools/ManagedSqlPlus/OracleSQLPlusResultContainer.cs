namespace Oracle.VsDevTools.ManagedSqlPlus
{
    /// <summary>
    /// What running a command gave: the command and its payload (rows affected, a reader, nested results...).
    /// </summary>
    internal interface OracleSQLPlusIResultContainer
    {
        OracleSQLPlusISQLCommand Command { get; set; }

        object Payload { get; set; }
    }

    internal class OracleSQLPlusResultContainer : OracleSQLPlusIResultContainer
    {
        /// <summary>
        /// Leaves Command and Payload null.
        /// </summary>
        public OracleSQLPlusResultContainer()
        {
        }

        /// <summary>
        /// Payload stays null until a caller sets it.
        /// </summary>
        public OracleSQLPlusResultContainer(OracleSQLPlusISQLCommand command)
        {
            Command = command;
        }

        public OracleSQLPlusISQLCommand Command { get; set; }

        public object Payload { get; set; }
    }
}
