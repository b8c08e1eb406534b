/*
 * Runs SQL through ADO.NET for the Oracle tools. Every statement is built by CreateCommand, which
 * sets text, type and bind-by-name through the provider and copies each AdapterParameter into a
 * driver parameter. Async runs go through RunAsync, which records the running command for Cancel
 * and links the CancellationToken to the command's own Cancel. IsCancellationRequested and the
 * running command are instance state, so only the most recently started async statement can be
 * reached by Cancel. GetParamDefaultInfoAsync uses the async query path to read ALL_ARGUMENTS and
 * set HasDefault on matching parameters.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Oracle.Management.Omo
{
    /// <summary>
    /// Runs statements on a connection through a provider: binds AdapterParameters, applies the provider's
    /// fetch settings and ties a cancellation token to the running command.
    /// </summary>
    public class ConnectionAdapterBase
    {
        /// <summary>
        /// Null for ConnectionAdapter, which can then use only the overloads that take a command or
        /// a connection.
        /// </summary>
        protected readonly DbConnection m_connection;
        protected readonly DbProvider m_provider;

        public ConnectionAdapterBase(DbConnection connection, DbProvider provider)
        {
            m_connection = connection;
            m_provider = provider;
        }

        /// <summary>
        /// Whether the last statement run with a token was cancelled.
        /// </summary>
        public bool IsCancellationRequested { get; private set; }

        /// <summary>
        /// Set only while RunAsync awaits a command and cleared in its finally; synchronous runs
        /// never set it, so Cancel cannot reach them.
        /// </summary>
        private DbCommand m_runningCommand;

        /// <summary>
        /// Cancels the statement running through the adapter, if any.
        /// </summary>
        public void Cancel()
        {
            // The flag is set even when nothing runs, and the next RunAsync resets it. Driver
            // exceptions from Cancel are swallowed so cancelling never throws to the caller.
            IsCancellationRequested = true;
            try { m_runningCommand?.Cancel(); } catch (Exception) { }
        }

        #region Statements on the adapter's connection

        public DbDataReader ExecuteQueryAdapter(string sql, ArrayList parameters)
        {
            // Binds by name only when every parameter has a name; a null or empty list binds by
            // position. Every list item must be an AdapterParameter, or Cast throws while the
            // command is built. The returned reader stays open, and the caller must dispose it.
            return CreateCommand(m_connection, sql, CommandType.Text, AllNamed(parameters), parameters?.Cast<AdapterParameter>()).ExecuteReader();
        }

        public int ExecuteNonQueryAdapter(string sql, ArrayList parameters)
        {
            using (DbCommand cmd = CreateCommand(m_connection, sql, CommandType.Text, AllNamed(parameters), parameters?.Cast<AdapterParameter>()))
            {
                return cmd.ExecuteNonQuery();
            }
        }

        #endregion

        #region Prepared commands

        public int ExecuteNonQueryAdapter(DbCommand cmd)
        {
            return cmd.ExecuteNonQuery();
        }

        public Task<DbDataReader> ExecuteQueryAdapterAsync(DbCommand cmd)
        {
            return ExecuteQueryAdapterAsync(cmd, CancellationToken.None);
        }

        public async Task<DbDataReader> ExecuteQueryAdapterAsync(DbCommand cmd, CancellationToken token)
        {
            // Awaited inside RunAsync so the token registration and the recorded command stay live
            // until the reader is returned.
            return await RunAsync(cmd, token, () => cmd.ExecuteReaderAsync(token));
        }

        public async Task<int> ExecuteNonQueryAdapterAsync(DbCommand cmd, CancellationToken token)
        {
            return await RunAsync(cmd, token, () => cmd.ExecuteNonQueryAsync(token));
        }

        #endregion

        #region Statements on a given connection

        /// <summary>
        /// Runs a query and returns its reader with the size of one row in bytes (to size fetches).
        /// </summary>
        public async Task<(DbDataReader, long)> ExecuteQueryAdapterAsync(string sql, CommandType cmdType, bool addToStatementCache, bool bindByName,
            int skipFrames, int initialLongFetchSize, List<AdapterParameter> parameters, DbConnection connection, CancellationToken token, long fetchSize = 0)
        {
            DbCommand cmd = CreateCommand(connection, sql, cmdType, bindByName, parameters);
            // Zero leaves the driver's default fetch size for LONG columns.
            if (initialLongFetchSize != 0)
                m_provider.SetDbProviderCommandInitialLongFetchSize(cmd, initialLongFetchSize);
            DbDataReader reader = await ExecuteQueryAdapterAsync(cmd, token);
            // The fetch size is set on the reader, so this step can only follow execution.
            if (fetchSize > 0)
                m_provider.SetFetchSize(reader, fetchSize);
            // Sums ColumnSize over the schema rows, and a null or non-int size counts as 0.
            // Example: columns reporting 20 and 22 give 42; with the provider's fallback schema
            // every column reports 4000.
            long rowSize = 0;
            DataTable schema = m_provider.GetSchemaTable(reader, null);
            foreach (DataRow row in schema.Rows)
                rowSize += row["ColumnSize"] is int size ? size : 0;
            return (reader, rowSize);
        }

        public void FillDataTable(string sql, DataTable dataTable, CommandType cmdType, bool addToStatementCache, bool bindByName,
            int initialLongFetchSize, List<AdapterParameter> parameters, DbConnection connection)
        {
            using (DbCommand cmd = CreateCommand(connection, sql, cmdType, bindByName, parameters))
            {
                if (initialLongFetchSize != 0)
                    m_provider.SetDbProviderCommandInitialLongFetchSize(cmd, initialLongFetchSize);
                using (DbDataReader reader = cmd.ExecuteReader())
                {
                    // Load reads all rows; the using blocks dispose the reader, then the command,
                    // even when loading throws.
                    dataTable.Load(reader);
                }
            }
        }

        /// <summary>
        /// Marks the parameters of a stored unit (qualifiedName: "SCHEMA"."UNIT" or "SCHEMA"."PACKAGE"."METHOD")
        /// that have a default value, from ALL_ARGUMENTS.
        /// </summary>
        public async Task GetParamDefaultInfoAsync(string qualifiedName, int paramCount, DbConnection connection, CancellationToken token,
            List<CodeObjectParameterBase> parameters)
        {
            if (paramCount == 0 || string.IsNullOrEmpty(qualifiedName))
                return;
            // Example: "HR"."PKG"."PROC" splits on the quote-dot-quote separator and has its outer
            // quotes trimmed, giving HR, PKG and PROC. The owner is the first part, the name the
            // last, and the package the middle part only when there are three.
            string[] parts = qualifiedName.Split("\".\"").Select(p => p.Trim('"')).ToArray();
            var binds = new List<AdapterParameter>
            {
                new AdapterParameter("OWNER", DbType.String, parts[0], ParameterDirection.Input),
                new AdapterParameter("NAME", DbType.String, parts[parts.Length - 1], ParameterDirection.Input),
                new AdapterParameter("PACKAGE", DbType.String, parts.Length > 2 ? parts[1] : null, ParameterDirection.Input)
            };
            (DbDataReader reader, _) = await ExecuteQueryAdapterAsync("SELECT ARGUMENT_NAME, DEFAULTED FROM ALL_ARGUMENTS WHERE OWNER = :OWNER AND OBJECT_NAME = :NAME AND NVL(PACKAGE_NAME, '-') = NVL(:PACKAGE, '-') AND ARGUMENT_NAME IS NOT NULL",
                CommandType.Text, false, true, 0, 0, binds, connection, token);
            // A null PACKAGE is bound as DBNull. NVL to '-' on both sides lets a standalone unit
            // match rows whose PACKAGE_NAME is null, which plain equality never would.
            using (reader)
            {
                while (await reader.ReadAsync(token))
                {
                    string name = reader.GetString(0);
                    // An ordinal, case-sensitive match against ARGUMENT_NAME as stored. Every
                    // parameter with that name is updated, and parameters missing from the result
                    // keep their HasDefault.
                    foreach (CodeObjectParameterBase param in parameters.Where(p => string.Equals(p.Name, name, StringComparison.Ordinal)))
                        param.HasDefault = !reader.IsDBNull(1) && reader.GetString(1) == "Y";
                }
            }
        }

        #endregion

        private async Task<T> RunAsync<T>(DbCommand cmd, CancellationToken token, Func<Task<T>> run)
        {
            // Reset here so a flag from an earlier statement, or from a Cancel between statements,
            // does not carry over.
            IsCancellationRequested = false;
            m_runningCommand = cmd;
            // Disposing the registration when the statement ends means a later cancel of the token
            // no longer touches this command.
            using (token.Register(() => { IsCancellationRequested = true; try { cmd.Cancel(); } catch (Exception) { } }))
            {
                try
                {
                    T result = await run();
                    // Makes a cancelled token surface as OperationCanceledException even when the
                    // driver completed the command normally.
                    token.ThrowIfCancellationRequested();
                    return result;
                }
                finally
                {
                    m_runningCommand = null;
                }
            }
        }

        private static bool AllNamed(ArrayList parameters)
        {
            // Example: two parameters, one of them unnamed, give false and therefore positional
            // binding.
            return parameters != null && parameters.Count > 0 && parameters.Cast<AdapterParameter>().All(p => !string.IsNullOrEmpty(p.Name));
        }

        private DbCommand CreateCommand(DbConnection connection, string sql, CommandType cmdType, bool bindByName, IEnumerable<AdapterParameter> parameters)
        {
            DbCommand cmd = connection.CreateCommand();
            cmd.CommandText = sql;
            cmd.CommandType = cmdType;
            m_provider.SetDbProviderCommandBindByName(cmd, bindByName);
            if (parameters != null)
            {
                foreach (AdapterParameter p in parameters)
                {
                    DbParameter dbParam = cmd.CreateParameter();
                    // An unnamed parameter keeps the driver's default name and binds by its
                    // position in the list.
                    if (!string.IsNullOrEmpty(p.Name))
                        dbParam.ParameterName = p.Name;
                    dbParam.DbType = p.DbType;
                    dbParam.Direction = p.Direction;
                    // A null value becomes DBNull.Value, which ADO.NET uses to send SQL NULL.
                    dbParam.Value = p.Value ?? DBNull.Value;
                    if (p.SourceColumn != null)
                        dbParam.SourceColumn = p.SourceColumn;
                    cmd.Parameters.Add(dbParam);
                }
            }
            return cmd;
        }
    }

    /// <summary>
    /// A connection adapter for commands and connections handed in per call.
    /// </summary>
    public class ConnectionAdapter : ConnectionAdapterBase
    {
        public ConnectionAdapter(DbProvider provider) : base(null, provider)
        {
        }
    }
}
