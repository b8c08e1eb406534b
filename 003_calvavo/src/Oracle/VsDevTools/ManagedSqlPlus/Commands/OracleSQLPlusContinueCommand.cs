/*
 * Implements CONTINUE, an error-handling command that holds a WHENEVER action and, when executed
 * or handled, passes that action and its session to OracleSQLPlusExitCommand.PerformAction.
 */
using ZalraNia.Contract;
using System;

namespace Oracle.VsDevTools.ManagedSqlPlus.Commands
{
    internal class OracleSQLPlusContinueCommand : OracleSQLPlusISQLPlusCommand, IErrorHandlingCommand
    {
        /// <summary>
        /// The default action is NONE.
        /// </summary>
        public OracleSQLPlusContinueCommand()
        {
            this.Action = OracleSQLPlusWheneverCommandAction.NONE;
        }

        public OracleSQLPlusContinueCommand(OracleSQLPlusSession sQLPLUSSession)
            :this()
        {
            this.Session = sQLPLUSSession;
        }

        /// <summary>
        /// This constructor does not chain to the default one, because it sets Action itself.
        /// </summary>
        public OracleSQLPlusContinueCommand(OracleSQLPlusSession sQLPLUSSession, OracleSQLPlusWheneverCommandAction action)
        {
            this.Session = sQLPLUSSession;
            this.Action = action;
        }

        public OracleSQLPlusWheneverCommandAction Action { get; set; }

        /// <summary>
        /// The string returned by Handle is discarded; the result is a container built from
        /// iSQLCommand.
        /// </summary>
        public override OracleSQLPlusIResultContainer Execute(OracleSQLPlusISQLCommand iSQLCommand, OracleSQLPlusSession sQLPLUSSession)
        {
            this.Handle();
            return new OracleSQLPlusResultContainer(iSQLCommand);
        }

        public string Handle()
        {
            return OracleSQLPlusExitCommand.PerformAction(this.Session, this.Action);    
        }

        public override string ToString()
        {
            return "CONTINUE";
        }
    }
}
