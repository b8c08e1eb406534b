using System;
using System.Data.Common;
using System.Linq;
using Oracle.Tools.Shared.Stackparser;

namespace Oracle.VsDevTools.ManagedSqlPlus
{
    internal static partial class OracleSQLPlusHelper
    {
        /// <summary>
        /// True when the subtype name starts with G_S_CREATE_ or the text starts with the word
        /// CREATE in any case. "CREATE_X" does not match, because there is no word boundary before
        /// the underscore.
        /// </summary>
        internal static bool IsCreateStatement(OracleSQLPlusISQLCommand command)
        {
            return command.StmtSubType.ToString().StartsWith("G_S_CREATE_") ||
                (command.SQLOrig != null && System.Text.RegularExpressions.Regex.IsMatch(command.SQLOrig, @"^\s*CREATE\b", System.Text.RegularExpressions.RegexOptions.IgnoreCase));
        }

        internal static bool IsUnsupportedCommand(OracleSQLPlusException e)
        {
            return e.ErrorCode == OracleSQLPlusErrorCode.UNSUPPORTED_COMMAND;
        }

        /// <summary>
        /// Before a command runs: reports the unknown and unsupported ones, skips comments,
        /// substitutes its &amp; variables and gets the values of its binds.
        /// </summary>
        internal static void PreExecute(OracleSQLPlusSession session, OracleSQLPlusISQLCommand command)
        {
            var sqlCommand = command as OracleSQLPlusSQLCommand;
            string firstLine = (command.SQLOrig ?? string.Empty).Trim().Split('\n')[0].Trim();
            if (sqlCommand != null && sqlCommand.Unsupported)
            {
                command.CanExecute = false;
                command.Type = ZalraNia.Services.ScriptExecutionService.Contracts.ScriptExecutionMessageType.Error;
                session.WriteToOutputWindow(command, sqlCommand.UnsupportedReason?.Message, false, false, false);
                return;
            }
            if (command.StmtType == OracleSQLPlusStmtType.G_C_SQLPLUS && command.StmtSubType == OracleSQLPlusStmtSubType.G_S_UNKNOWN)
            {
                command.CanExecute = false;
                // A first line of one character is skipped with no message.
                if (firstLine.Length > 1)
                {
                    string[] words = firstLine.Split(OracleSQLPlusConstants.SEPRATOR_CHARS, StringSplitOptions.RemoveEmptyEntries);
                    // With several words only the first 10 characters are quoted: "FOOBARBAZQUX A"
                    // gives "FOOBARBAZQ". A single word is quoted whole.
                    OracleSQLPlusException e = words.Length > 1
                        ? OracleSQLPlusExceptionFactory.GetException(OracleSQLPlusErrorCode.UNKNOWN_COMMAND_BEGINNING_IGNORED, new object[] { firstLine.Substring(0, Math.Min(10, firstLine.Length)) })
                        : OracleSQLPlusExceptionFactory.GetException(OracleSQLPlusErrorCode.UNKNOWN_COMMAND_IGNORED, new object[] { firstLine });
                    command.Type = ZalraNia.Services.ScriptExecutionService.Contracts.ScriptExecutionMessageType.Error;
                    session.WriteToOutputWindow(command, e.Message, false, false, false);
                }
                return;
            }
            if (command.IsComment)
            {
                command.CanExecute = false;
                return;
            }
            session.SubstituteVariables(command);
            if (command.Binds != null && command.Binds.Count > 0)
            {
                session.BindVariableManager.Substitute(command, session);
            }
        }

        /// <summary>
        /// After a SQL or PL/SQL command ran: its rows go to the client as a result, the others give their SQL*Plus feedback line.
        /// </summary>
        /// <param name="feedbackAs">the statement kind the feedback is given for, when a SQL*Plus command ran the statement</param>
        internal static void PostExecute(OracleSQLPlusSession session, OracleSQLPlusISQLCommand command, OracleSQLPlusIResultContainer result, OracleSQLPlusStmtSubType? feedbackAs = null)
        {
            // Without feedbackAs only SQL and PL/SQL commands get a result or feedback. Passing it
            // lets a SQL*Plus command give the feedback of the statement it ran.
            if (feedbackAs == null && command.StmtType != OracleSQLPlusStmtType.G_C_SQL && command.StmtType != OracleSQLPlusStmtType.G_C_PLSQL)
            {
                return;
            }
            // A query gives its rows and no feedback line.
            if (result?.Payload is DbDataReader reader)
            {
                session.SendQueryResult(command, reader);
                return;
            }
            // A warning replaces the feedback line and is written even when FEEDBACK is off.
            string warning = session.TakeWarning();
            if (warning != null)
            {
                command.Type = ZalraNia.Services.ScriptExecutionService.Contracts.ScriptExecutionMessageType.Warning;
                session.WriteToOutputWindow(command, warning + GetCompileErrors(session, command), false, false, false);
            }
            else if (session.SET_FEEDBACK.IsOn)
            {
                // A payload that is not an int counts as 0 rows.
                string feedback = GetFeedback(command, result?.Payload is int rows ? rows : 0, feedbackAs ?? command.StmtSubType);
                if (!string.IsNullOrEmpty(feedback))
                {
                    session.WriteToOutputWindow(command, feedback, false, false, false);
                }
            }
        }

        /// <summary>
        /// The errors of the PL/SQL unit the command created, which also go to the client as diagnostics.
        /// </summary>
        private static string GetCompileErrors(OracleSQLPlusSession session, OracleSQLPlusISQLCommand command)
        {
            // Only a PL/SQL CREATE looks up errors. Anything else adds an empty string to the
            // warning.
            if (command.StmtType != OracleSQLPlusStmtType.G_C_PLSQL || !IsCreateStatement(command))
            {
                return string.Empty;
            }
            Tuple<string, string, string> created = ParseCreate(command.ModifiedSQL);
            string owner = PreProcessName(created.Item2);
            if (string.IsNullOrEmpty(owner))
            {
                // An unqualified name belongs to the current schema.
                owner = session.GetCurrentSchema();
            }
            var errors = ZalraNia.Utilities.Utils.FetchSourceTypeErrorText(session.UilConn, session.Provider, PreProcessName(created.Item3), created.Item1, owner);
            foreach (var diagnostic in errors.Item2)
            {
                // the unit's lines count from the line the statement starts on in the document
                var start = new ZalraNia.Services.Workspace.Contracts.TextPositionStartAtZero(diagnostic.Range.Start.Line + command.AbsoluteStartLine - 1, diagnostic.Range.Start.Character);
                diagnostic.Range = new ZalraNia.Services.Workspace.Contracts.TextRangeStartAtZero(start, start);
            }
            if (errors.Item2.Count > 0)
            {
                session.Integrator?.PublishDiagnostics(errors.Item2);
            }
            // This is a line break plus the error text, even when no diagnostics came back.
            return Environment.NewLine + errors.Item1;
        }

        /// <summary>
        /// The line SQL*Plus prints after a statement that is not a query.
        /// </summary>
        internal static string GetFeedback(OracleSQLPlusISQLCommand command, int rowsAffected, OracleSQLPlusStmtSubType subType)
        {
            // Only 1 is singular, so 0 gives "0 rows updated."
            string rows = rowsAffected + (rowsAffected == 1 ? " row " : " rows ");
            switch (subType)
            {
                case OracleSQLPlusStmtSubType.G_S_INSERT: return rows + "inserted.";
                case OracleSQLPlusStmtSubType.G_S_UPDATE: return rows + "updated.";
                case OracleSQLPlusStmtSubType.G_S_DELETE: return rows + "deleted.";
                case OracleSQLPlusStmtSubType.G_S_MERGE: return rows + "merged.";
                case OracleSQLPlusStmtSubType.G_S_BEGIN:
                case OracleSQLPlusStmtSubType.G_S_DECLARE:
                case OracleSQLPlusStmtSubType.G_S_PLSQLLABEL:
                    return "PL/SQL procedure successfully completed.";
                case OracleSQLPlusStmtSubType.G_S_COMMIT: return "Commit complete.";
                case OracleSQLPlusStmtSubType.G_S_ROLLBACK: return "Rollback complete.";
                case OracleSQLPlusStmtSubType.G_S_SAVEPOINT: return "Savepoint created.";
                case OracleSQLPlusStmtSubType.G_S_GRANT: return "Grant succeeded.";
                case OracleSQLPlusStmtSubType.G_S_REVOKE: return "Revoke succeeded.";
                case OracleSQLPlusStmtSubType.G_S_CALL: return "Call completed.";
                case OracleSQLPlusStmtSubType.G_S_SET_TRANSACTION: return "Transaction set.";
                case OracleSQLPlusStmtSubType.G_S_SET_ROLE: return "Role set.";
                case OracleSQLPlusStmtSubType.G_S_SET_CONSTRAINT: return "Constraint set.";
                case OracleSQLPlusStmtSubType.G_S_LOCK: return "Table(s) Locked.";
                case OracleSQLPlusStmtSubType.G_S_COMMENT: return "Comment created.";
                case OracleSQLPlusStmtSubType.G_S_EXPLAIN: return "Explained.";
            }
            // The object type is shown in sentence case: "PACKAGE BODY" gives "Package body". An
            // empty type gives "Statement".
            string objectType = string.IsNullOrEmpty(command.ObjectType) ? "Statement" : command.ObjectType.Trim();
            objectType = char.ToUpperInvariant(objectType[0]) + objectType.Substring(1).ToLowerInvariant();
            // A CREATE is recognized from its subtype name or its text, so it is reported as
            // created before the switch below.
            if (IsCreateStatement(command))
            {
                return objectType + " created.";
            }
            // This switch reads the command's own subtype, not subType.
            switch (command.StmtSubType)
            {
                case OracleSQLPlusStmtSubType.G_S_ALTER: return objectType + " altered.";
                case OracleSQLPlusStmtSubType.G_S_DROP: return objectType + " dropped.";
                case OracleSQLPlusStmtSubType.G_S_TRUNCATE: return objectType + " truncated.";
                case OracleSQLPlusStmtSubType.G_S_ANALYZE: return objectType + " analyzed.";
                case OracleSQLPlusStmtSubType.G_S_RENAME: return "Table renamed.";
                case OracleSQLPlusStmtSubType.G_S_PURGE: return objectType + " purged.";
                case OracleSQLPlusStmtSubType.G_S_FLASHBACK: return "Flashback complete.";
                // An empty string means PostExecute writes no line.
                default: return string.Empty;
            }
        }

        /// <summary>
        /// The message of a failed command: the database error as it came, or the SQL*Plus one.
        /// </summary>
        internal static string GetErrorMessage(OracleSQLPlusSession session, Exception e)
        {
            Exception inner = e;
            // Unwraps nested AggregateExceptions down to the first exception that is not one.
            while (inner is AggregateException && inner.InnerException != null)
            {
                inner = inner.InnerException;
            }
            return inner.Message;
        }

        internal static OracleSQLPlusStatementExecutor GetExecutor(OracleSQLPlusISQLCommand command, OracleSQLPlusSession session)
        {
            // Only SQL and PL/SQL get an executor. The other kinds get null.
            if (command.StmtType == OracleSQLPlusStmtType.G_C_SQL || command.StmtType == OracleSQLPlusStmtType.G_C_PLSQL)
            {
                return new OracleSQLPlusStatementExecutor(command, session);
            }
            return null;
        }

        /// <summary>
        /// The query the script execution service keeps for a command.
        /// </summary>
        internal static QueryInfo ConvertToQueryInfo(OracleSQLPlusISQLCommand command)
        {
            var queryInfo = new QueryInfo
            {
                Id = string.IsNullOrEmpty(command.Id) ? Guid.NewGuid().ToString() : command.Id,
                QueryString = (command.DisplaySQL ?? command.SQLOrig ?? string.Empty).Trim(),
            };
            // The Id is written back, so later calls for the same command give the same Id.
            command.Id = queryInfo.Id;
            switch (command.StmtSubType)
            {
                case OracleSQLPlusStmtSubType.G_S_SELECT:
                case OracleSQLPlusStmtSubType.G_S_WITH:
                    queryInfo.QueryType = QueryType.Select;
                    break;
                case OracleSQLPlusStmtSubType.G_S_INSERT:
                    queryInfo.QueryType = QueryType.Insert;
                    break;
                case OracleSQLPlusStmtSubType.G_S_UPDATE:
                    queryInfo.QueryType = QueryType.Update;
                    break;
                case OracleSQLPlusStmtSubType.G_S_DELETE:
                    queryInfo.QueryType = QueryType.Delete;
                    break;
                case OracleSQLPlusStmtSubType.G_S_MERGE:
                    queryInfo.QueryType = QueryType.Merge;
                    break;
                case OracleSQLPlusStmtSubType.G_S_GRANT:
                case OracleSQLPlusStmtSubType.G_S_REVOKE:
                    queryInfo.QueryType = QueryType.DCL;
                    break;
                case OracleSQLPlusStmtSubType.G_S_DESCRIBE:
                    queryInfo.QueryType = QueryType.Describe;
                    break;
                default:
                    // A PL/SQL CREATE gives PLSQLOther and any other PL/SQL gives Declarative. A
                    // SQL CREATE or a DDL result gives DDL, and the rest give Normal.
                    queryInfo.QueryType = command.StmtType == OracleSQLPlusStmtType.G_C_PLSQL
                        ? (IsCreateStatement(command) ? QueryType.PLSQLOther : QueryType.Declarative)
                        : IsCreateStatement(command) || command.StmtResultType == OracleSQLPlusStmtResultType.G_R_DDL ? QueryType.DDL : QueryType.Normal;
                    break;
            }
            return queryInfo;
        }
    }
}
