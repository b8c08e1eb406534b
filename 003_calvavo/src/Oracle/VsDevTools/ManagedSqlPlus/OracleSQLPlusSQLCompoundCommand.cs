/*
 * Groups child SQL commands and runs them in insertion order as one command. For each child,
 * Execute registers a QueryInfo with the session, runs PreExecute, executes it if CanExecute
 * allows, and runs PostExecute on any non-null result. The results are gathered into the Payload
 * of a single container.
 */
using System.Collections.Generic;
using System.Data.Common;
using Oracle.Tools.Shared.Stackparser;

namespace Oracle.VsDevTools.ManagedSqlPlus
{
	internal class OracleSQLPlusSQLCompoundCommand : OracleSQLPlusSQLCommand
	{
		/// <summary>
		/// This list is mutable and internal, and the Commands property returns it directly, so
		/// callers can change it without going through addCommand.
		/// </summary>
		internal IList<OracleSQLPlusSQLCommand> m_Commands = new List<OracleSQLPlusSQLCommand>();

		public OracleSQLPlusSQLCompoundCommand(OracleSQLPlusSQLCommand sqlCommand):base(sqlCommand)
		{
		}

		public OracleSQLPlusSQLCompoundCommand(OracleSQLPlusStmtType stmtType,
			OracleSQLPlusStmtSubType stmtSubType,
			OracleSQLPlusStmtResultType stmtResultType,
			bool executable) : base(stmtType, stmtSubType, stmtResultType, executable)
		{
		}

		public OracleSQLPlusSQLCompoundCommand(string SQLCommandText) : base(SQLCommandText)
		{
		}

		public virtual IList<OracleSQLPlusSQLCommand> Commands
		{
			get
			{
				return m_Commands;
			}
		}

		public virtual void addCommand(OracleSQLPlusSQLCommand cmd)
		{
			// Null commands are silently skipped, so Commands never holds null from this path.
			if (cmd != null)
			{
				m_Commands.Add(cmd);
			}
		}

		public override OracleSQLPlusIResultContainer Execute(OracleSQLPlusSession session)
		{
			OracleSQLPlusIResultContainer result = new OracleSQLPlusResultContainer();
            var resultContainers = new List<OracleSQLPlusIResultContainer>();
			foreach (OracleSQLPlusSQLCommand command in m_Commands)
			{
				// Since this is a regular command object, we can just execute its "main" code directly...

				// Notify of execution start in case of command execution after an exception in the queue
                QueryInfo queryInfo = OracleSQLPlusHelper.ConvertToQueryInfo(command);
                // The QueryInfo is linked to the child and registered before PreExecute, so it is
                // tracked even when the child turns out not to be executable.
                command.LinkQueryInfo = queryInfo;
                session.QueryResultsManager.AddQuery(queryInfo);

                command.PreExecute(session);
				// A child that cannot execute produces no result container and adds nothing to the
				// payload.
				if (command.CanExecute)
				{
					OracleSQLPlusIResultContainer resultContainer = command.Execute(session);
					// Null results are dropped, so with three children where one returns null,
					// Payload holds two containers.
					if (resultContainer != null)
					{
						resultContainer.Command = command;
						command.PostExecute(session, resultContainer);

						resultContainers.Add(resultContainer);
					}
				}
			}
			// Payload is set even when there are no children, and in that case it is an empty
			// list.
			result.Payload = resultContainers;


			return result;
		}

		public override void PreExecute(OracleSQLPlusSession session)
		{
			OracleSQLPlusHelper.PreExecute(session, this);
		}

		public override void PostExecute(OracleSQLPlusSession session, OracleSQLPlusIResultContainer result)
		{
			OracleSQLPlusHelper.PostExecute(session, this, result);
		}

		/// <summary>
		/// Always reports true and ignores assignments, so the compound command itself always runs.
		/// </summary>
		public override bool CanExecute
		{
			get
			{
				return true;
			}
			set
			{
			}
		}
	}
}
