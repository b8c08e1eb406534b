namespace Oracle.VsDevTools.ManagedSqlPlus
{
    /// <summary>
    /// A command that sets session state (SET options, COMPUTE): it parses its text, then stores the values in the session.
    /// </summary>
    internal abstract class OracleSQLPlusISystemVariable : OracleSQLPlusISQLPlusCommand
    {
        /// <summary>SHOW can display the value</summary>
        protected bool m_ShowSupported = true;

        /// <summary>STORE SET saves the value</summary>
        protected bool m_StoreSupported = true;

        public abstract string Name { get; }

        protected abstract object Parse(OracleSQLPlusISQLCommand iSQLCommand);

        protected abstract void SetValues(OracleSQLPlusISQLCommand command, object result, OracleSQLPlusSession sQLPLUSSession);

        public override OracleSQLPlusIResultContainer Execute(OracleSQLPlusISQLCommand iSQLCommand, OracleSQLPlusSession sQLPLUSSession)
        {
            // Parse always runs first, and whatever object it returns is passed to SetValues
            // unchanged.
            SetValues(iSQLCommand, Parse(iSQLCommand), sQLPLUSSession);
            // The container carries only the command; its Payload stays null.
            return new OracleSQLPlusResultContainer(iSQLCommand);
        }
    }
}
