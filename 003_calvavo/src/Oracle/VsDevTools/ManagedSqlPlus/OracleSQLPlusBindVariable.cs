using System;

namespace Oracle.VsDevTools.ManagedSqlPlus
{
    /// <summary>
    /// A bind variable of the session (VARIABLE) or one prompted for a single command.
    /// </summary>
    internal class OracleSQLPlusBindVariable : IDisposable
    {
        public OracleSQLPlusBindVariable(OracleSQLPlusSession session, string name, string dataType, OracleSQLPlusISQLCommand command)
        {
            Session = session;
            Name = name;
            DataType = dataType;
            Command = command;
        }

        public OracleSQLPlusSession Session { get; }

        public string Name { get; }

        /// <summary>the SQL*Plus type: NUMBER, VARCHAR2(n), REFCURSOR... ("STRING" for a prompted value)</summary>
        public string DataType { get; set; }

        /// <summary>
        /// Null until set. Dispose sets it back to null.
        /// </summary>
        public object Value { get; set; }

        /// <summary>the command that last set the variable</summary>
        public OracleSQLPlusISQLCommand Command { get; set; }

        /// <summary>the result id of the rows a REFCURSOR variable holds</summary>
        public string CurrentResultSetId { get; set; }

        /// <summary>
        /// Disposes the value when it is disposable and then drops it, so a second call does
        /// nothing. Name, DataType and Command are kept, and Value can be set again.
        /// </summary>
        public void Dispose()
        {
            (Value as IDisposable)?.Dispose();
            Value = null;
        }
    }
}
