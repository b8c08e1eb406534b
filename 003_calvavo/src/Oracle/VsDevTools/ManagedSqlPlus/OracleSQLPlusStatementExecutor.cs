using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using ZalraNia.Infrastructure;

namespace Oracle.VsDevTools.ManagedSqlPlus
{
    /// <summary>
    /// Runs a SQL statement or PL/SQL block on the session's connection: rows, rows affected,
    /// DBMS_OUTPUT lines, implicit result sets and OUT binds.
    /// </summary>
    internal class OracleSQLPlusStatementExecutor
    {
        private readonly OracleSQLPlusISQLCommand m_command;
        private readonly OracleSQLPlusSession m_session;
        private readonly string m_text;

        public OracleSQLPlusStatementExecutor(OracleSQLPlusISQLCommand command, OracleSQLPlusSession session)
        {
            m_command = command;
            m_session = session;
            // Only SELECT and WITH are read as rows. Every other statement, including DML with a
            // RETURNING clause, goes through ExecuteNonQuery.
            IsPlsql = command.StmtType == OracleSQLPlusStmtType.G_C_PLSQL;
            IsQuery = command.StmtSubType == OracleSQLPlusStmtSubType.G_S_SELECT || command.StmtSubType == OracleSQLPlusStmtSubType.G_S_WITH;
            // A null text becomes empty. The command then fails on the server rather than here.
            m_text = (command.ModifiedSQL ?? string.Empty).Trim();
            if (!IsPlsql)
            {
                // SQL without its terminator, PL/SQL as written
                m_text = m_text.TrimEnd(';', '/').TrimEnd();
            }
        }

        /// <summary>
        /// Runs a PL/SQL block for a SQL*Plus command (EXECUTE) with the command's binds and output.
        /// </summary>
        public OracleSQLPlusStatementExecutor(OracleSQLPlusISQLCommand command, OracleSQLPlusSession session, string plsqlBlock)
        {
            m_command = command;
            m_session = session;
            IsPlsql = true;
            // The block is used exactly as given, without trimming. IsQuery stays false, so this
            // path always runs as a non-query with bind read-back.
            m_text = plsqlBlock;
        }

        private bool IsQuery { get; }

        private bool IsPlsql { get; }

        public OracleSQLPlusIResultContainer Execute()
        {
            DbConnection connection = m_session.UilConn;
            // This is checked before any command or result is made, so nothing is left to dispose
            // when it throws.
            if (connection == null || connection.State != ConnectionState.Open)
            {
                // Built directly rather than through the factory, so the text is SP2-0640 even
                // though the code says unsupported command.
                throw new OracleSQLPlusException(OracleSQLPlusErrorCode.UNSUPPORTED_COMMAND, "SP2-0640: Not connected");
            }
            var result = new OracleSQLPlusResultContainer(m_command);
            if (IsPlsql)
            {
                // Applied before the block runs so the SERVEROUTPUT setting covers the block's
                // DBMS_OUTPUT calls.
                m_session.EnableServerOutput(m_session.SET_SERVEROUTPUT.IsOn);
            }
            DbCommand dbCommand = connection.CreateCommand();
            dbCommand.CommandText = m_text;
            List<(BindVar bind, DbParameter parameter)> binds = AddBindParameters(dbCommand);
            try
            {
                if (IsQuery)
                {
                    // The reader is handed to the caller, which then owns it. The command is
                    // deliberately not disposed in finally while the reader still uses it.
                    result.Payload = dbCommand.ExecuteReader();
                    return result;
                }
                result.Payload = dbCommand.ExecuteNonQuery();
                // Runs only after a successful execute. A failed block leaves the session's
                // variables unchanged.
                ReadBackBinds(binds);
                if (IsPlsql)
                {
                    SendImplicitResults(dbCommand);
                }
            }
            finally
            {
                // Runs even when execution throws, so output the block printed before failing is
                // still shown.
                if (IsPlsql && m_session.SET_SERVEROUTPUT.IsOn)
                {
                    WriteServerOutput(connection);
                }
                if (!IsQuery)
                {
                    dbCommand.Dispose();
                }
            }
            return result;
        }

        private List<(BindVar, DbParameter)> AddBindParameters(DbCommand dbCommand)
        {
            var parameters = new List<(BindVar, DbParameter)>();
            if (m_command.Binds == null)
            {
                return parameters;
            }
            foreach (BindVar bind in m_command.Binds)
            {
                // Falls back to a temporary variable. An unknown name binds as NULL.
                OracleSQLPlusBindVariable variable = m_session.BindVariableManager.GetVariable(bind.VarName)
                    ?? m_session.BindVariableManager.GetTempVariable(bind.VarName);
                DbParameter parameter = dbCommand.CreateParameter();
                parameter.ParameterName = bind.VarName;
                parameter.Value = variable?.Value ?? DBNull.Value;
                // InputOutput lets one parameter both pass the variable's value in and carry what
                // the block assigned back out.
                parameter.Direction = ParameterDirection.InputOutput;
                dbCommand.Parameters.Add(parameter);
                parameters.Add((bind, parameter));
            }
            return parameters;
        }

        /// <summary>
        /// Keeps in the session's variables what a block assigned to them.
        /// </summary>
        private void ReadBackBinds(List<(BindVar bind, DbParameter parameter)> binds)
        {
            foreach (var (bind, parameter) in binds)
            {
                // Only declared variables take the new value. Temporary ones found at bind time
                // are not written back.
                OracleSQLPlusBindVariable variable = m_session.BindVariableManager.GetVariable(bind.VarName);
                if (variable != null)
                {
                    variable.Value = parameter.Value;
                    variable.Command = m_command;
                }
            }
        }

        private void SendImplicitResults(DbCommand dbCommand)
        {
            // A missing provider or a null list means there are no implicit results to send.
            List<object> cursors = m_session.Provider?.GetDbProviderImplicitRefCursors(dbCommand);
            if (cursors == null)
            {
                return;
            }
            foreach (object cursor in cursors)
            {
                m_session.SendQueryResult(m_command, m_session.Provider.GetDataReaderFromRefCursor(cursor));
            }
        }

        private void WriteServerOutput(DbConnection connection)
        {
            // Errors are logged, not thrown. This runs inside finally and must not replace the
            // statement's own exception.
            try
            {
                var lines = new ArrayList();
                m_session.Provider?.GetDBMSOutPut(lines, connection);
                if (lines.Count > 0)
                {
                    // Lines are joined with Environment.NewLine. Nothing is written when the
                    // buffer was empty.
                    m_session.WriteToOutputWindow(m_command, string.Join(Environment.NewLine, lines.Cast<object>()), false, false, false);
                }
            }
            catch (Exception e)
            {
                Logger.Log(e);
            }
        }
    }
}
