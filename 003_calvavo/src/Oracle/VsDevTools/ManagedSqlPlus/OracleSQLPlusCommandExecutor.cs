using System;
using System.Collections.Generic;
using Oracle.VsDevTools.ManagedSqlPlus.Commands;

namespace Oracle.VsDevTools.ManagedSqlPlus
{
    /// <summary>
    /// Gives the command logic of a SQL*Plus command by its statement subtype.
    /// </summary>
    internal static class OracleSQLPlusCommandExecutor
    {
        /// <summary>
        /// Each call makes a new logic instance bound to the command. The result is null for a
        /// subtype with no case here.
        /// </summary>
        internal static OracleSQLPlusISQLPlusCommand GetSQLPlusCommand(OracleSQLPlusISQLCommand command)
        {
            OracleSQLPlusISQLPlusCommand logic = null;
            switch (command.StmtSubType)
            {
                case OracleSQLPlusStmtSubType.G_S_PROMPT: logic = new OracleSQLPlusPromptCommand(); break;
                case OracleSQLPlusStmtSubType.G_S_DEFINE: logic = new OracleSQLPlusDefineCommand(); break;
                case OracleSQLPlusStmtSubType.G_S_UNDEFINE: logic = new OracleSQLPlusUndefineCommand(); break;
                case OracleSQLPlusStmtSubType.G_S_EXECUTE: logic = new OracleSQLPlusExecuteCommand(); break;
                case OracleSQLPlusStmtSubType.G_S_RUN: logic = new OracleSQLPlusRunCommand(); break;
                case OracleSQLPlusStmtSubType.G_S_EXIT: logic = new OracleSQLPlusExitCommand(); break;
                case OracleSQLPlusStmtSubType.G_S_WHENEVER: logic = new OracleSQLPlusWheneverCommand(); break;
                case OracleSQLPlusStmtSubType.G_S_VARIABLE: logic = new OracleSQLPlusVariableCommand(); break;
                case OracleSQLPlusStmtSubType.G_S_PRINT: logic = new OracleSQLPlusPrintCommand(); break;
                // These three subtypes share the start logic.
                case OracleSQLPlusStmtSubType.G_S_AT:
                case OracleSQLPlusStmtSubType.G_S_ATNESTED:
                case OracleSQLPlusStmtSubType.G_S_START: logic = new OracleSQLPlusStartCommand(); break;
                case OracleSQLPlusStmtSubType.G_S_SPOOL: logic = new OracleSQLPlusSpoolCommand(); break;
                case OracleSQLPlusStmtSubType.G_S_ACCEPT: logic = new OracleSQLPlusAcceptCommand(); break;
                case OracleSQLPlusStmtSubType.G_S_DISCONNECT: logic = new OracleSQLPlusDisconnectCommand(); break;
                case OracleSQLPlusStmtSubType.G_S_CONNECT: logic = new OracleSQLPlusConnectCommand(); break;
                case OracleSQLPlusStmtSubType.G_S_COMPUTE: logic = new OracleSQLPlusComputeCommand(); break;
                case OracleSQLPlusStmtSubType.G_S_DESCRIBE: logic = new OracleSQLPlusDescribeCommand(); break;
                case OracleSQLPlusStmtSubType.G_S_INPUT: logic = new OracleSQLPlusInputCommand(); break;
                case OracleSQLPlusStmtSubType.G_S_XQUERY: logic = new OracleSQLPlusXQueryCommand(); break;
                case OracleSQLPlusStmtSubType.G_S_PWORD: logic = new OracleSQLPlusPasswordCommand(); break;
                case OracleSQLPlusStmtSubType.G_S_LIST:
                // SQLTERMINATOR_CHAR runs the list logic.
                case OracleSQLPlusStmtSubType.G_S_SQLTERMINATOR_CHAR: logic = new OracleSQLPlusListCommand(); break;
                default:
                    // This matches on the enum member's name, so renaming a member changes which
                    // logic it gets.
                    if (command.StmtSubType == OracleSQLPlusStmtSubType.G_S_SET || command.StmtSubType.ToString().StartsWith("G_S_SET_"))
                    {
                        logic = new OracleSQLPlusSetOptionsCommand();
                    }
                    break;
            }
            logic?.SetInternalCommand(command);
            return logic;
        }
    }

    /// <summary>
    /// The command logic of the SQL*Plus commands by statement subtype.
    /// </summary>
    internal static class OracleSQLPlusCommandParser
    {
        /// <summary>
        /// One instance per subtype, shared by every caller for the life of the process, so any
        /// state these instances keep is shared too.
        /// </summary>
        internal static readonly Dictionary<OracleSQLPlusStmtSubType, OracleSQLPlusISQLPlusCommand> CommandStore =
            new Dictionary<OracleSQLPlusStmtSubType, OracleSQLPlusISQLPlusCommand>
            {
                [OracleSQLPlusStmtSubType.G_S_SET_SQLTERMINATOR] = new OracleSQLPlusSetSQLTerminatorCommand(),
                [OracleSQLPlusStmtSubType.G_S_SET_BLOCKTERMINATOR] = new OracleSQLPlusSetBlockTerminatorCommand(),
                [OracleSQLPlusStmtSubType.G_S_SET_SQLPREFIX] = new OracleSQLPlusSetSQLPrefixCommand(),
                [OracleSQLPlusStmtSubType.G_S_SET_SQLBLANKLINES] = new OracleSQLPlusSetSQLBlanklinesCommand(),
                [OracleSQLPlusStmtSubType.G_S_SET_CMDSEP] = new OracleSQLPlusSetCmdsepCommand(),
                [OracleSQLPlusStmtSubType.G_S_SET_DEFINE] = new OracleSQLPlusSetDefineCommand(),
                [OracleSQLPlusStmtSubType.G_S_SET_ESCAPE] = new OracleSQLPlusSetEscapeCommand(),
                [OracleSQLPlusStmtSubType.G_S_SET_CONCAT] = new OracleSQLPlusSetConcatCommand(),
                [OracleSQLPlusStmtSubType.G_S_SET_HEADING] = new OracleSQLPlusSetHeadingCommand(),
                [OracleSQLPlusStmtSubType.G_S_SET_FEEDBACK] = new OracleSQLPlusSetFeedbackCommand(),
                [OracleSQLPlusStmtSubType.G_S_SET_MARKUP] = new OracleSQLPlusSetMarkupCommand(),
                [OracleSQLPlusStmtSubType.G_S_SET_RECSEP] = new OracleSQLPlusSetRecsepCommand(),
                [OracleSQLPlusStmtSubType.G_S_SET_UNDERLINE] = new OracleSQLPlusSetUnderlineCommand(),
                [OracleSQLPlusStmtSubType.G_S_SET_COLSEP] = new OracleSQLPlusSetTextCommand("COLSEP", " "),
                [OracleSQLPlusStmtSubType.G_S_SET_NULL] = new OracleSQLPlusSetTextCommand("NULL", string.Empty),
                [OracleSQLPlusStmtSubType.G_S_SET_INSTANCE] = new OracleSQLPlusSetTextCommand("INSTANCE", "LOCAL"),
                [OracleSQLPlusStmtSubType.G_S_SET_WORKSHEETNAME] = new OracleSQLPlusSetTextCommand("WORKSHEETNAME", string.Empty),
                [OracleSQLPlusStmtSubType.G_S_SET_LINESIZE] = new OracleSQLPlusSetNumberCommand("LINESIZE", 80, 1, 32767),
                [OracleSQLPlusStmtSubType.G_S_SET_LONG] = new OracleSQLPlusSetNumberCommand("LONG", 80, 1, 2000000000),
                [OracleSQLPlusStmtSubType.G_S_SET_LOBOFFSET] = new OracleSQLPlusSetNumberCommand("LOBOFFSET", 1, 1, int.MaxValue),
                [OracleSQLPlusStmtSubType.G_S_SET_SERVEROUTPUT] = new OracleSQLPlusSetBooleanCommand("SERVEROUTPUT", true),
            };
    }

    /// <summary>
    /// Reports the SQL*Plus commands that have no command logic, and the unknown ones.
    /// </summary>
    internal class OracleSQLPlusUnsupportedCommandHandler
    {
        /// <summary>
        /// An unknown subtype only throws. A command with no logic is also marked Unsupported and
        /// keeps the exception, which PreExecute later writes to the output.
        /// </summary>
        internal void ValidateCommandSupported(OracleSQLPlusSQLCommand command)
        {
            string firstLine = (command.SQLOrig ?? string.Empty).Trim().Split('\n')[0].Trim();
            if (command.StmtSubType == OracleSQLPlusStmtSubType.G_S_UNKNOWN)
            {
                throw OracleSQLPlusExceptionFactory.GetException(OracleSQLPlusErrorCode.UNKNOWN_COMMAND_IGNORED, new object[] { firstLine });
            }
            if (command.CommandLogic == null)
            {
                OracleSQLPlusException e = OracleSQLPlusExceptionFactory.GetException(OracleSQLPlusErrorCode.UNSUPPORTED_COMMAND,
                    new object[] { firstLine.Split(OracleSQLPlusConstants.SEPRATOR_CHARS, StringSplitOptions.RemoveEmptyEntries)[0] });
                command.Unsupported = true;
                command.UnsupportedReason = e;
                throw e;
            }
        }
    }
}
