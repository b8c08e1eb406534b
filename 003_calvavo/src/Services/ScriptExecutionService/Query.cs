/*
 * Runs one parsed SQL, PL/SQL or DESC statement against an Oracle connection and records both its
 * outcome message and any result sets. ExecuteAsync maps the statement's QueryType to an execution
 * kind, and ExecuteInternalAsync then picks and opens a connection, prompts for bind input through
 * the owning Queries object, runs the command through ConnectionAdapter and fills QueryEventParams
 * with the final message type and text. Readers are wrapped in QueryResult objects stored in
 * QueryResults, keyed by EMPTYGUID for a statement's main result or by a fresh GUID for ref
 * cursors, whose key is then placed in the matching bind variable's Value. Code objects are bound
 * by SetDBParameters before execution and read back by ReadDBParameters afterwards. A non-empty
 * warning, set through SetWarningMessage, replaces the success message, and Dispose releases every
 * stored QueryResult.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using static ZalraNia.Contract.ServerConfig;
using ZalraNia.Contract.ServerLifecycle;
using ZalraNia.Infrastructure;
using ZalraNia.Localization;
using ZalraNia.Services;
using ZalraNia.Services.ConnectionManager;
using ZalraNia.Services.ConnectionManager.Contracts;
using ZalraNia.Services.DataExplorer;
using ZalraNia.Services.LanguageService.Contracts;
using ZalraNia.Services.ScriptExecutionService.Contracts;
using ZalraNia.Utilities;
using Oracle.Management.Omo;
using Oracle.Tools.Shared;
using Oracle.Tools.Shared.DataModel;
using Oracle.Tools.Shared.DescribeCommand;
using Oracle.Tools.Shared.Stackparser;
using Oracle.VsDevTools.ManagedSqlPlus;

namespace ZalraNia.Services.ScriptExecutionService
{
    /// <summary>
    ///     Contains and manages the data that is required to uniquely locate a query.
    ///     Also provides asynchronous execution methods and cancellation;
    ///     as well as methods for getting queryResultSet given a row range.
    /// </summary>
    public class Query : IOracleDbProviderNotify, IDisposable
    {
        #region Private Fields

        /// <summary>
        ///     Unique identifier of the file owning the query
        /// </summary>
        private readonly string OwnerUri;

        /// <summary>
        ///     Unique identifier of the connection.
        /// </summary>
        private readonly string ConnectionUri;

        /// <summary>
        /// store the query content and type. 
        /// </summary>
        public QueryInfo QueryInfo;

        /// <summary>
        ///     Represents cancel management for the query execution event.
        ///     Instance will be created before execute begins
        /// </summary>
        private CancellationToken QueryExecutionCancellationToken;

        /// <summary>
        ///     Represents cancel management for the data read event.
        ///     Instance will be created before execute begins
        /// </summary>
        private CancellationToken DataReadCancellationToken;

        /// <summary>
        /// Holds the signal that a PL/SQL debug run waits on after the session has been attached to
        /// the debugger and before the statement runs.
        /// </summary>
        private DebugSessionProps m_debugSessionProps;
        /// <summary>
        /// The owning collection, used to prompt the user for bind values and to report that a
        /// debug connection has been created.
        /// </summary>
        private Queries m_queries;

        /// <summary>
        /// Milliseconds of wait allowed per bind variable; UserInputTimeOut multiplies it by the
        /// bind variable count.
        /// </summary>
        private const int BindVariableTimeout = 30000;//30 seconds;
        /// <summary>
        /// Output string and binary parameters get this size on databases older than DB_120, and it
        /// is the maximum fetch size passed when output values are converted.
        /// </summary>
        internal const int MaxFetchSize = 4000;
        #endregion

        #region Properties

        /// <summary>
        /// Keyed by result id: EMPTYGUID holds the single main result of a SELECT, a PL/SQL
        /// function or a DESC, and GUID strings hold implicit or output ref cursors.
        /// </summary>
        public ConcurrentDictionary<string, QueryResult> QueryResults { get; set; }

        /// <summary>
        /// Gets or sets Execution Id.
        /// </summary>
        public string ExecutionId { get; set; }

        /// <summary>
        /// Gets or sets QueryId.
        /// </summary>
        public string QueryId { get; set; }

        /// <summary>
        /// Gets or sets whether query has executed
        /// </summary>
        public bool HasExecuted { get; set; }

        /// <summary>
        /// Rebuilt at the start of every ExecuteInternalAsync call, or by ExecuteAsync for an
        /// unknown query type; callers read the final MessageType and Message from it.
        /// </summary>
        public ScriptExecutionMessageEventParams QueryEventParams { get; set; }

        /// <summary>
        /// Describe Result.
        /// </summary>
        private DescribeData DescribeResult { get; set; }

        /// <summary>
        /// Gets or sets the warning message to be displayed to the user.
        /// </summary>
        public string WarningMessge { get; set; } = string.Empty;

        /// <summary>
        /// Get/set the value of SubstitutionVariableTimeOut.
        /// </summary>
        public int SubstitutionVariableTimeOut { get; internal set; } = 120000;

        /// <summary>
        /// Indicates whether the user must supply values for input bind variables.
        /// </summary>
        public bool IsUserInputNeeded
        {
            get
            {
                // A null or empty bind variable collection needs no input.
                if (QueryInfo.BindVariables != null && QueryInfo.BindVariables.Count > 0)
                {
                    // True as soon as one variable has direction IN or IN/OUT, compared without
                    // regard to case; a set holding only OUT variables returns false.
                    return (QueryInfo.BindVariables.Values.Any(p => p.Direction.Equals("IN", StringComparison.OrdinalIgnoreCase) || p.Direction.Equals("IN/OUT", StringComparison.OrdinalIgnoreCase)));
                }
                return false;
            }
        }

        /// <summary>
        /// Get the value for User Input Timeout.
        /// </summary>
        public int UserInputTimeOut
        {
            get
            {
                if (!IsUserInputNeeded) return 0; // if no user input is needed, then return 0 as wait tme.
                // Every bind variable counts, OUT ones included: two IN variables and one OUT
                // variable give 3 × 30000 = 90000 ms.
                return BindVariableTimeout * QueryInfo.BindVariables.Count; // timeout is equal to 30 seconds per Bind Variable.
            }
        }

        #endregion
        /// <summary>
        /// Stays -1 until a command has been prepared, then holds the LOB fetch size read back from
        /// the provider; it is passed to each QueryResult built from a data reader.
        /// </summary>
        private int m_initialLOBFetchSize = -1;

        #region Constructor

        /// <summary>
        /// Only stores identifiers, tokens and collaborators and starts an empty result dictionary;
        /// nothing runs until ExecuteAsync is called.
        /// </summary>
        public Query(string ownerUri, string connectionUri, string executionId, string queryId, QueryInfo queryInfo,
            CancellationToken queryCancellationToken, CancellationToken dataCancellationToken, DebugSessionProps debugSessionProps, Queries queries)
        {
            OwnerUri = ownerUri;
            ConnectionUri = connectionUri;
            ExecutionId = executionId;
            QueryId = queryId;
            QueryInfo = queryInfo;

            QueryExecutionCancellationToken = queryCancellationToken;
            DataReadCancellationToken = dataCancellationToken;

            QueryResults = new ConcurrentDictionary<string, QueryResult>();
            m_debugSessionProps = debugSessionProps;
            m_queries = queries;
        }
        #endregion


        #region Execute Methods
        /// <summary>
        /// Executing with Query Continue Flag.
        /// </summary>
        /// <returns></returns>
        public async Task<bool> ExecuteAsync()
        {
            // Stays true for DCL and for unknown types, so the statements that follow still run;
            // only ExecuteInternalAsync can set it to false.
            bool continueExecutingQueries = true; //It is default true
            switch (QueryInfo.QueryType)
            {
                case QueryType.Select:
                case QueryType.Insert:
                case QueryType.Update:
                case QueryType.Delete:
                case QueryType.PLSQLOther:
                case QueryType.Merge:
                case QueryType.PLSQLFunction:
                    // These types run through a data reader, whose RecordsAffected or rows are
                    // used afterwards.
                    continueExecutingQueries = await ExecuteInternalAsync(QueryExecutionType.Query);
                    break;
                case QueryType.DDL:
                    // DDL runs as a non-query, and its message is built from DBMS output.
                    continueExecutingQueries = await ExecuteInternalAsync(QueryExecutionType.NonQuery);
                    break;
                case QueryType.Declarative:
                case QueryType.CodeObject:
                case QueryType.PLSQLDebug:
                    // These run as a stored procedure call with named bind parameters, and their
                    // output parameters and implicit cursors are collected afterwards.
                    continueExecutingQueries = await ExecuteInternalAsync(QueryExecutionType.CodeObject);
                    break;
                case QueryType.Desc:
                    continueExecutingQueries = await ExecuteInternalAsync(QueryExecutionType.Desc);
                    break;
                // DCL runs nothing and leaves QueryEventParams as it was.
                case QueryType.DCL:
                    break;
                default:
                    // An unsupported type only records an InvalidQuery error event; no connection
                    // is touched.
                    QueryEventParams = new ScriptExecutionMessageEventParams
                    {
                        OwnerUri = OwnerUri,
                        ExecutionId = ExecutionId,
                        QueryId = QueryId,
                        SqlQuery = QueryInfo.QueryString,
                        MessageType = ScriptExecutionMessageType.Error,
                        Message = LocalizedResources.InvalidQuery,
                        QueryType = QueryInfo.QueryType,
                        MessageId = Guid.NewGuid().ToString(),
                    };
                    break;
            };
            return continueExecutingQueries;
        }
        /// <summary>
        ///     Executes the query
        ///     If the query errors, the error is recorded in the query event parameters.
        /// </summary>
        /// <returns>
        /// True if execution of the following queries should continue.
        /// </returns>
        private async Task<bool> ExecuteInternalAsync(QueryExecutionType queryType)
        {
            // Becomes false only when no open connection can be obtained, which stops the rest of
            // the script; ordinary execution errors leave it true.
            bool continueExecutingQueries = true;
            bool hasPlSqlErrors = false;
            string connectionURI = string.Empty;
            DbConnection connection = null;
            ConnectionServiceProvider connectionService = null;
            try
            {
                // A new event is created on every call, so no message from an earlier run carries
                // over; MessageType is set once the outcome is known.
                QueryEventParams = new ScriptExecutionMessageEventParams
                {
                    OwnerUri = OwnerUri,
                    ExecutionId = ExecutionId,
                    QueryId = QueryId,
                    SqlQuery = QueryInfo.QueryString,
                    QueryType = QueryInfo.QueryType,
                    MessageId = Guid.NewGuid().ToString(),
                };
                // Type of the query is determined using text. 
                // Therefore, URI of the editors must not be changed for Debug Commands.
                if (QueryInfo.QueryType == QueryType.PLSQLFunction
                    || QueryInfo.QueryType == QueryType.Declarative
                    || QueryInfo.QueryType == QueryType.PLSQLDebug)
                { connectionURI = ConnectionUri; }
                else
                { connectionURI = OwnerUri; }

                // A failure to get a connection is logged and swallowed, which leaves connection
                // null and leads to the ConnectionDoesNotExist error branch below.
                try
                {
                    connectionService = global::ZalraNia.Infrastructure.LanguageServerHost.Instance.ServiceRegistry.GetService<ConnectionServiceProvider>();
                    // Debug runs ask for a separate connection named "Debug" under the URI, and
                    // the finally block removes it again; every other type uses "Default".
                    if (QueryInfo.QueryType == QueryType.PLSQLDebug) { connection = await connectionService.GetOrOpenConnectionAsync(connectionURI, "Debug"); }
                    else { connection = await connectionService.GetOrOpenConnectionAsync(connectionURI, "Default"); }
                }
                catch (Exception ex)
                {
                    Logger.Log(string.Format("Exception on gettting connection for URI {0}", OwnerUri));
                    Logger.Log(ex);
                }

                if (connection != null && connection.State == ConnectionState.Open)
                {
                    if (QueryInfo.QueryType == QueryType.PLSQLDebug)
                    {
                        // The session is attached to the debugger before the flag is set and the
                        // wait begins; if attaching throws, the outer catch records the error.
                        UpdateConnectionForDebug(connection, QueryInfo.DebugHostIP, QueryInfo.DebugPort);
                        m_queries.DebugConnectionCreated = true;
                        // Blocks this thread with no timeout until the debug session sets the
                        // signal.
                        m_debugSessionProps.BlockExecutionStartSignal.WaitOne();
                    }

                    if (IsUserInputNeeded)
                    {
                        // Bind values must be supplied before SetDBParameters copies them into the
                        // command.
                        await m_queries.TakeInputFromUser(this);
                    }
                    string message = LocalizedResources.CompletedSuccessfully;
                    DbProvider dbProvider = ConnectionServiceProvider.GetProvider(OracleDBProviderType.ODP);
                    // Registers this object to receive the connection's info messages before the
                    // command runs.
                    dbProvider.SetDbProviderConnectionInfoMessageHandler(connection, this);
                    if (queryType == QueryExecutionType.Query || queryType == QueryExecutionType.NonQuery || queryType == QueryExecutionType.CodeObject)
                    {
                        DbDataReader dataReader = null;
                        using (DbCommand command = connection.CreateCommand())
                        {
                            // LOB and LONG fetch sizes come from settings; the LOB size the
                            // provider actually applies is read back right after and handed to
                            // every QueryResult.
                            dbProvider.SetDbProviderCommandInitialLOBFetchSize(command, LanguageServerSettings.OracleLangServerSettingValues.QueryExecutionSettings.MaxFetchSize);
                            dbProvider.SetDbProviderCommandInitialLongFetchSize(command, LanguageServerSettings.OracleLangServerSettingValues.QueryExecutionSettings.MaxFetchSize);
                            command.CommandText = QueryInfo.QueryString;
                            m_initialLOBFetchSize = dbProvider.GetDbProviderCommandInitialLOBFetchSize(command);

                            ConnectionAdapter connAdapter = new ConnectionAdapter(dbProvider);
                            if (queryType == QueryExecutionType.Query)
                            {
                                // Only the Query kind keeps a reader; for the other kinds
                                // dataReader stays null, and the message logic below depends on
                                // that.
                                dataReader = await connAdapter.ExecuteQueryAdapterAsync(command, QueryExecutionCancellationToken);
                            }
                            else
                            {
                                try
                                {
                                    // Enables DBMS output so that GetDBMSOutMessage can collect it
                                    // later; a failure here is logged and execution goes on.
                                    CodeObjectUtilities.EnableDBMSOuts(connection, dbProvider, null);
                                }
                                catch (Exception ex)
                                {
                                    Logger.Log(ex);
                                }

                                if (queryType == QueryExecutionType.CodeObject)
                                {
                                    // Binding by name matches parameters to the procedure's
                                    // arguments by their names rather than by their order.
                                    command.CommandType = CommandType.StoredProcedure;
                                    dbProvider.SetDbProviderCommandBindByName(command, true);
                                    SetDBParameters(QueryInfo, command, connection);
                                }
                                await connAdapter.ExecuteNonQueryAdapterAsync(command, QueryExecutionCancellationToken);
                                // The debug flag is switched off right after the call, before
                                // output parameters are read.
                                if (QueryInfo.QueryType == QueryType.PLSQLDebug)
                                {
                                    UpdateConnectionDisconnectFromDebugger(connection);
                                }

                                if (queryType == QueryExecutionType.CodeObject)
                                {
                                    // Output parameters are read first; each implicit cursor then
                                    // adds an extra OUT bind variable.
                                    await ReadDBParameters(QueryInfo, command, connection);
                                    // Each implicit result set is named ImplicitResultSetName plus
                                    // a counter starting at 1, stored under a fresh GUID, and
                                    // recorded as an OUT REF CURSOR bind variable whose Value is
                                    // that GUID, so the client can find it through the bind
                                    // variables.
                                    List<object> implicitCursors = dbProvider.GetDbProviderImplicitRefCursors(command);
                                    if (implicitCursors != null)
                                    {
                                        int implicitCursorCounter = 1;
                                        foreach (object implicitCursor in implicitCursors)
                                        {
                                            StringBuilder implicitCursorName = new StringBuilder();
                                            implicitCursorName.Append(OracleSQLPlusConstants.ImplicitResultSetName);
                                            implicitCursorName.Append(" ");
                                            implicitCursorName.Append(implicitCursorCounter++);
                                            string resultKey = Guid.NewGuid().ToString();

                                            DbDataReader implicitResultSetReader = dbProvider.GetDataReaderFromRefCursor(implicitCursor);
                                            string resultsetName = implicitCursorName.ToString();
                                            QueryResults[resultKey] = new QueryResult(implicitResultSetReader, QueryExecutionCancellationToken,
                                                DataReadCancellationToken, QueryInfo, m_initialLOBFetchSize, resultsetName, dbProvider, "<NULL>");
                                            BindVariable implicitBindVariable = new BindVariable
                                            {
                                                Name = implicitCursorName.ToString(),
                                                Direction = "OUT",
                                                DataType = "REF CURSOR",
                                                Value = resultKey,
                                                IsImplicitRefCursor = true
                                            };
                                            QueryInfo.BindVariables.Add(resultsetName, implicitBindVariable);
                                        }
                                    }
                                }
                            }
                        }

                        // A warning replaces the success message; for PLSQLOther it also marks the
                        // event as an error and appends the compile errors of the object that was
                        // created or altered.
                        if (!string.IsNullOrWhiteSpace(WarningMessge))
                        {
                            message = WarningMessge;
                            if (QueryInfo.QueryType == QueryType.PLSQLOther)
                            {
                                string objName = null;
                                string objOwner = null;
                                string objType = null;
                                hasPlSqlErrors = true;
                                Tuple<string, string, string> parsedTuple = null;
                                // The parsers are tried in this order: Java source or resource,
                                // then CREATE, then ALTER. The first one whose third item is not
                                // empty wins, otherwise every part is empty. The tuple is read as
                                // (type, owner, name).
                                parsedTuple = OracleSQLPlusScriptParser.ParseJavaSourceOrResource(QueryInfo.QueryString.Trim());
                                objType = parsedTuple.Item3;
                                if (string.IsNullOrEmpty(objType))
                                {
                                    parsedTuple = OracleSQLPlusHelper.ParseCreate(QueryInfo.QueryString.Trim());
                                    objType = parsedTuple.Item3;
                                    if (string.IsNullOrEmpty(objType))
                                    {
                                        parsedTuple = OracleSQLPlusHelper.ParseAlter(QueryInfo.QueryString.Trim());
                                        objType = parsedTuple.Item3;
                                        if (string.IsNullOrEmpty(objType))
                                        {
                                            parsedTuple = new Tuple<string, string, string>(string.Empty, string.Empty, string.Empty);
                                        }
                                    }
                                }
                                objName = parsedTuple.Item3;
                                objOwner = parsedTuple.Item2;
                                objType = parsedTuple.Item1;
                                // With no owner in the statement, the current user of the editor's
                                // connection is used.
                                if (string.IsNullOrEmpty(objOwner) && connectionService != null)
                                {
                                    objOwner = connectionService.GetCurrentUser(OwnerUri);
                                }
                                objOwner = OracleSQLPlusHelper.PreProcessName(objOwner);
                                objType = OracleSQLPlusHelper.PreProcessName(objType);
                                // The name is upper-cased while the owner and type go through
                                // PreProcessName; all three have tabs replaced with spaces before
                                // the error lookup.
                                objName = OracleSQLPlusHelper.ReplaceTabWithSpace(objName).ToUpper();
                                objOwner = OracleSQLPlusHelper.ReplaceTabWithSpace(objOwner);
                                objType = OracleSQLPlusHelper.ReplaceTabWithSpace(objType);

                                Tuple<string, List<Diagnostic>> reulstTuple = Utils.FetchSourceTypeErrorText(connection, dbProvider, objName, objType, objOwner);
                                // The error text goes after a CRLF, below the warning.
                                message = message + "\r\n" + reulstTuple.Item1;
                            }
                        }
                        else if (QueryInfo.QueryType != QueryType.Select && QueryInfo.QueryType != QueryType.PLSQLFunction)
                        {
                            if (dataReader != null)
                            {
                                int rowsAffected = dataReader.RecordsAffected;

                                // -1 leaves the CompletedSuccessfully message; for example, an
                                // UPDATE that touches 3 rows reports RowsAffected formatted with
                                // 3.
                                if (rowsAffected != -1)
                                {
                                    message = string.Format(LocalizedResources.RowsAffected, rowsAffected);

                                }
                            }
                            else if (QueryInfo.QueryType == QueryType.PLSQLOther || QueryInfo.QueryType == QueryType.DDL ||
                                     QueryInfo.QueryType == QueryType.Declarative || QueryInfo.QueryType == QueryType.CodeObject ||
                                     QueryInfo.QueryType == QueryType.PLSQLDebug)
                            {
                                // DDL and PLSQLOther get a completion line, while code objects and
                                // debug runs start empty so that only their DBMS output shows.
                                if (QueryInfo.QueryType == QueryType.PLSQLOther || QueryInfo.QueryType == QueryType.DDL)
                                {
                                    message = LocalizedResources.PLSQLCompleted;
                                }
                                else
                                {
                                    message = string.Empty;
                                }
                                // Any DBMS output is appended after a CRLF, framed by the console
                                // begin and end markers.
                                string dbmsOutcontent = GetDBMSOutMessage(connection, dbProvider);
                                if (!string.IsNullOrEmpty(dbmsOutcontent))
                                {
                                    message = message + "\r\n" + dbmsOutcontent;
                                }
                            }
                        }
                        else
                        {
                            // The main result always goes under EMPTYGUID, replacing any earlier
                            // entry there; a SELECT that raised a warning stores no result.
                            QueryResults[OracleSQLPlusConstants.EMPTYGUID] = new QueryResult(dataReader, QueryExecutionCancellationToken,
                                DataReadCancellationToken, QueryInfo, m_initialLOBFetchSize, string.Empty, dbProvider, "<NULL>");
                        }

                        //Return Status
                        QueryEventParams.MessageType = hasPlSqlErrors ? ScriptExecutionMessageType.Error : ScriptExecutionMessageType.Message;
                        QueryEventParams.Message = message;
                        // Set only on this path; the DESC path sets HasExecuted itself, and only
                        // when it succeeds.
                        HasExecuted = true;
                    }
                    else if (queryType == QueryExecutionType.Desc)
                    {
                        await ExecuteDescribeCommandAsync(connection, dbProvider);
                    }
                }
                else
                {
                    // Without an open connection the event carries the URI that was tried, and the
                    // remaining statements of the script are not run.
                    QueryEventParams.MessageType = ScriptExecutionMessageType.Error;
                    QueryEventParams.Message = string.Format(LocalizedResources.ConnectionDoesNotExist, connectionURI);
                    continueExecutingQueries = false;
                }
            }
            catch (Exception ex)
            {
                // Any exception becomes an error event with the exception's text; the return value
                // is not changed, so the script goes on.
                Logger.Log(ex);
                QueryEventParams.MessageType = ScriptExecutionMessageType.Error;
                QueryEventParams.Message = ex.Message;
                if (QueryExecutionCancellationToken.IsCancellationRequested)
                {
                    // When the query token was cancelled, the cancellation message replaces the
                    // exception text.
                    QueryEventParams.Message = LocalizedResources.CurrentOperationCancelled;
                    return continueExecutingQueries;
                }
                QueryEventParams.Message = ex.Message;
            }
            finally
            {
                // After a debug run, whether it succeeded or failed, the debug connection is
                // closed and its "Debug" entry is removed from the URI's connection storage.
                if (QueryInfo.QueryType == QueryType.PLSQLDebug)
                {
                    if (connection != null && connection.State == ConnectionState.Open)
                    {
                        try
                        {
                            connection.Close();
                        }
                        catch
                        {
                            // Close failures are only logged, so the connection entry is still
                            // removed afterwards.
                            Logger.Log("Error on closing connection.");
                        }
                    }
                    if (connectionService != null && connectionURI != null)
                    {
                        ZalraNia.Services.ConnectionManager.Contracts.OracleConnectionInfoStorage cm = null;
                        connectionService.TryFindConnection(connectionURI, out cm);
                        if (cm != null)
                        {
                            cm.RemoveDBConnection("Debug");
                        }
                    }
                }
            }
            return continueExecutingQueries;
        }

        /// <summary>
        /// Update Connection for debug information stored.
        /// </summary>
        /// <param name="connection">The DB connection. </param>
        private void UpdateConnectionForDebug(DbConnection connection, string debugHostIP, int debugPort)
        {
            Logger.Log("UpdateConnectionForDebug- Start");
            // Two steps in order: turn on the session debug flag, then attach the session over
            // TCP.
            try
            {
                using (DbCommand dbCommand = connection.CreateCommand())
                {
                    // Enables PL/SQL debugging for this session before it is attached.
                    dbCommand.CommandText = "ALTER SESSION SET PLSQL_DEBUG = TRUE";
                    dbCommand.CommandType = CommandType.Text;
                    dbCommand.ExecuteNonQuery();
                }

                using (DbCommand dbCommand = connection.CreateCommand())
                {
                    // Calls DBMS_DEBUG_JDWP.CONNECT_TCP with host then port as positional
                    // parameters, so the order in which they are added matters.
                    dbCommand.CommandText = "DBMS_DEBUG_JDWP.CONNECT_TCP";
                    dbCommand.CommandType = CommandType.StoredProcedure;
                    var p1 = dbCommand.CreateParameter();
                    dbCommand.Parameters.Add(p1);
                    p1.DbType = DbType.String;
                    p1.Value = debugHostIP;
                    var p2 = dbCommand.CreateParameter();
                    dbCommand.Parameters.Add(p2);
                    p2.DbType = DbType.String;
                    p2.Value = debugPort;
                    dbCommand.ExecuteNonQuery();

                }

            }
            catch (Exception ex)
            {
                Logger.Log("Error on updating connection for Debug");
                Logger.Log(ex);
                // The error is logged and rethrown so that ExecuteInternalAsync records it as the
                // statement's error.
                throw;
            }
            Logger.Log("UpdateConnectionForDebug- End");
        }

        /// <summary>
        /// Update the connection when disconnecting from debugger.
        /// </summary>
        /// <param name="connection"></param>
        private void UpdateConnectionDisconnectFromDebugger(DbConnection connection)
        {
            Logger.Log("UpdateConnectionDisconnectFromDebugger- Start");
            try
            {
                using (DbCommand dbCommand = connection.CreateCommand())
                {
                    // Errors here are logged and not rethrown, so the statement's result is still
                    // reported.
                    dbCommand.CommandText = "ALTER SESSION SET PLSQL_DEBUG = FALSE";
                    dbCommand.CommandType = CommandType.Text;
                    dbCommand.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                Logger.Log("Error on updating connection to disconnect from debugger");
                Logger.Log(ex);
            }
            Logger.Log("UpdateConnectionDisconnectFromDebugger- End");
        }

        /// <summary>
        /// Get the DBMS Output messages.
        /// </summary>
        /// <param name="conn"></param>
        /// <param name="provider"></param>
        /// <returns></returns>
        private string GetDBMSOutMessage(DbConnection conn, DbProvider provider)
        {
            string message = string.Empty;
            ArrayList al = new ArrayList();

            try
            {
                // A failure while reading output is logged, and whatever lines were collected are
                // still used.
                CodeObjectUtilities.GetDBMSOuts(conn, provider, al);
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
            }

            // No lines means an empty string is returned. Two lines give four output lines: the
            // begin marker, the two lines and the end marker.
            if (al.Count > 0)
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine(LocalizedResources.ConsoleOutBegin);
                foreach (string x in al)
                {
                    sb.AppendLine(x);
                }
                sb.AppendLine(LocalizedResources.ConsoleOutEnd);
                message = sb.ToString();
            }
            return message;

        }


        /// <summary>
        /// Sets the Warning message
        /// </summary>
        /// <param name="msg"></param>
        public void SetWarningMessage(string msg)
        {
            // Read after the command has run; any non-empty value replaces the success message in
            // ExecuteInternalAsync.
            WarningMessge = msg;
        }

        /// <summary>
        /// Execute DESC command
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="dbProvider"></param>
        /// <returns></returns>
        private async Task ExecuteDescribeCommandAsync(DbConnection connection, DbProvider dbProvider)
        {
            // Awaits an already completed task; all of the work below runs synchronously.
            await Task.FromResult(0);
            string statement = QueryInfo.QueryString.Trim();
            bool showSchema = false;
            bool showHeader = true;
            string objectCompleteName = string.Empty;
            string schema = string.Empty;
            string dialect = null;
            string status = string.Empty;
            string detail = string.Empty;
            bool cyclicSynonymDetected = false;
            bool databaseError = false;
            string outputText = null;

            // Parsing splits the statement into an optional schema and an object name; on failure,
            // outputText becomes the error message and nothing is queried.
            bool parseSuccess = OracleObjectMetaData.CheckValidityOfDescCommand(statement, out schema, out objectCompleteName, out dialect, out outputText);
            if (parseSuccess)
            {
                // An explicit schema is shown in the output and the header is hidden; otherwise
                // the current user of the editor's connection is used.
                if (!string.IsNullOrEmpty(schema))
                {
                    showSchema = true;
                    showHeader = false;
                }
                else
                {
                    ConnectionServiceProvider connectionService = ZalraNia.Infrastructure.LanguageServerHost.Instance.ServiceRegistry.GetService<ConnectionServiceProvider>();
                    schema = connectionService.GetCurrentUser(OwnerUri); //use same as connection service
                }

                DatabaseVersion dbVersion = UtilsBase.GetDBVersion(connection.ServerVersion);
                OracleObjectMetaData objectMetaData = new OracleObjectMetaData(dbProvider, dbVersion,
                          schema, false, 1, 1, false, false, -1, false, string.Empty);

                DescribeResult = new DescribeData() { Schema = schema };

                // Cancelling the query token calls Cancel on the metadata lookup while it runs.
                QueryExecutionCancellationToken.Register(() => objectMetaData?.Cancel());
                // The description is produced as HTML, and status, detail and the two flags are
                // filled through ref parameters.
                DescribeResult.Result = objectMetaData.GetObjectMetaData(connection, objectCompleteName, schema, true, showHeader, showSchema, ref status,
                           ref detail, ref cyclicSynonymDetected, ref databaseError, DescribeOutput.HTML).GetResult();

                DescribeResult.Name = objectCompleteName;
                // The checks run in this order: cyclic synonym, INVALID status, then database
                // error, where the result text itself becomes the message. None of them stores a
                // result.
                if (cyclicSynonymDetected)
                {
                    QueryEventParams.MessageType = ScriptExecutionMessageType.Error;
                    QueryEventParams.Message = string.Format(LocalizedResources.CyclicSynonym, objectCompleteName);
                    return;
                }
                else if (string.Equals(status.ToUpper(), "INVALID"))
                {
                    QueryEventParams.MessageType = ScriptExecutionMessageType.Error;
                    QueryEventParams.Message = LocalizedResources.ErrObjInvalid;
                    return;
                }
                else if (databaseError)
                {
                    QueryEventParams.MessageType = ScriptExecutionMessageType.Error;
                    QueryEventParams.Message = DescribeResult.Result;
                    return;
                }

                QueryEventParams.MessageType = ScriptExecutionMessageType.Message;
                QueryEventParams.Message = LocalizedResources.CompletedSuccessfully;
                HasExecuted = true;
                // The HTML is returned as a one-row, one-column table so it can travel through the
                // same QueryResult path as query rows.
                DataTable dt = new DataTable(); string columnName = GetColumnName();
                dt.Columns.Add(columnName);
                DataRow dr = dt.NewRow();
                dr[columnName] = DescribeResult.Result;
                dt.Rows.Add(dr);
                dt.AcceptChanges();
                DbDataReader dataReader = dt.CreateDataReader();
                // A LOB fetch size of -1 is passed because this reader comes from an in-memory
                // table rather than from a command.
                QueryResults[OracleSQLPlusConstants.EMPTYGUID] = new QueryResult(dataReader, QueryExecutionCancellationToken,
                    DataReadCancellationToken, QueryInfo, -1, string.Empty, dbProvider, "<NULL>");
            }
            else
            {
                QueryEventParams.MessageType = ScriptExecutionMessageType.Error;
                QueryEventParams.Message = outputText;
                return;
            }
        }

        /// <summary>
        /// Builds the column header from the schema and name stored by ExecuteDescribeCommandAsync,
        /// so it must run after DescribeResult has been filled.
        /// </summary>
        private string GetColumnName()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("Desc");
            sb.Append(" ");
            // With schema HR and name EMPLOYEES the header is "Desc HR.EMPLOYEES"; with an empty
            // schema it is "Desc EMPLOYEES".
            if (!string.IsNullOrEmpty(DescribeResult.Schema))
            {
                sb.Append(DescribeResult.Schema);
                sb.Append(".");
            }
            sb.Append(DescribeResult.Name);
            return sb.ToString();
        }

        #endregion

        #region Result Set Methods
        /// <summary>
        ///     General method for saving a resultset to various formats.
        /// </summary>
        /// <param name="requestParams">Contains information about what subset of the query to save as well as the desired format.</param>
        /// <returns>A task that performs the save as a background operation</returns>
        public async Task<string> SaveQueryResultAsync(SaveQueryResultRequestParams requestParams)
        {
            QueryResult queryResult = null;
            // An unknown result id returns null and saves nothing.
            if (QueryResults.TryGetValue(requestParams.QueryResultId, out queryResult))
            {
                return await queryResult.SaveOrCopyData(requestParams);
            }
            return null;
        }

        /// <summary>
        /// Cancel save as.
        /// </summary>
        /// <param name="queryResultId">The identifier for the query result</param>
        internal void CancelSaveOperation(string queryResultId)
        {
            QueryResult queryResult;
            // An unknown result id is ignored.
            if (QueryResults.TryGetValue(queryResultId, out queryResult))
            {
                queryResult?.CancelSaveOperation();
            }
        }
        #endregion Result Set Methods

        #region Code object
        /// <summary>
        /// Get the output parameters.
        /// </summary>
        /// <param name="command"></param>
        /// <param name="dbCommand"></param>
        /// <param name="conn"></param>
        /// <returns></returns>
        private async Task ReadDBParameters(QueryInfo command, DbCommand dbCommand, DbConnection conn)
        {
            // Only Output, InputOutput and ReturnValue parameters are read back; each value is
            // stored in the bind variable found by the parameter's name with the identifier
            // trimmed.
            foreach (DbParameter parameter in dbCommand.Parameters)
            {
                if (parameter.Direction != ParameterDirection.Input)
                {
                    PLSQLType paramType;
                    object value;
                    if (command.BindVariables.ContainsKey(UtilsBase.TrimIdentifier(parameter.ParameterName)))
                    {
                        paramType = command.BindVariables[UtilsBase.TrimIdentifier(parameter.ParameterName)].PLSQLDataType;
                        value = await GetParamOutputValue(paramType, parameter, conn, Query.MaxFetchSize, -1);
                        command.BindVariables[UtilsBase.TrimIdentifier(parameter.ParameterName)].Value = value;
                    }
                    else if (command.BindVariables.ContainsKey("\"ReturnValue\"") &&
                        command.BindVariables["\"ReturnValue\""].Parameter.DbDirection == ParameterDirection.ReturnValue)
                    {
                        // The return type comes from the bind variable's DataType text; Enum.Parse
                        // throws when that text does not name a PLSQLType member.
                        paramType = (PLSQLType)Enum.Parse(typeof(PLSQLType), command.BindVariables["\"ReturnValue\""].DataType);
                        value = await GetParamOutputValue(paramType, parameter, conn, Query.MaxFetchSize, -1);
                        command.BindVariables["\"ReturnValue\""].Value = value;
                    }
                }
            }
        }

        /// <summary>
        /// Turns one bound parameter into a value for the client; a ref cursor becomes the key of a
        /// new QueryResult instead of its data.
        /// </summary>
        internal async Task<object> GetParamOutputValue(PLSQLType paramType, DbParameter orclparam, DbConnection conn, int maxFetchSize, int lobOffset)
        {
            object baseValue = null;
            DbProvider dbProvider = ConnectionServiceProvider.GetProvider(OracleDBProviderType.ODP);
            // Input-only parameters return their raw value without conversion.
            if (orclparam.Direction == ParameterDirection.Input)
            {
                baseValue = orclparam.Value;
                return baseValue;
            }

            // A ref cursor is recognised by its runtime type name, and only when the value is not
            // DBNull.
            if ((paramType == PLSQLType.REFCURSOR || paramType == PLSQLType.SYS_REFCURSOR) &&
                 orclparam.Value != DBNull.Value && orclparam.Value.GetType().Name.Equals("OracleRefCursor"))
            {
                //Result to be returned to the client.
                DbDataReader dataReader = (DbDataReader)(dbProvider.GetDataReaderFromRefCursor(orclparam.Value));

                if (dataReader != null)
                {
                    string key = Guid.NewGuid().ToString();
                    var qr = new QueryResult(dataReader, QueryExecutionCancellationToken, DataReadCancellationToken, QueryInfo, m_initialLOBFetchSize, orclparam.ParameterName, dbProvider, "<NULL>");
                    // Rows up to the MaxRows setting are loaded into memory before the key is
                    // returned.
                    await qr.GetMoreRowsToMemoryStorageAsync(LanguageServerSettings.OracleLangServerSettingValues.QueryExecutionSettings.ResultSetSettings.MaxRows, DataReadCancellationToken, CancellationToken.None);
                    QueryResults[key] = qr;
                    baseValue = key;
                }
            }
            else
            {
                // Every other type is extracted by the provider according to its PLSQL type.
                baseValue = dbProvider.GetValueFromODPParam(paramType, orclparam);
            }
            // The extracted value, or the cursor key, then passes through the provider's Oracle
            // type conversion, which uses maxFetchSize and lobOffset.
            var value = dbProvider.ConvertToValueFromOracleType(baseValue, maxFetchSize, lobOffset, OracleBFileFetchMode.None, true);
            return value;
        }

        /// <summary>
        /// SetDBParameters
        /// </summary>
        /// <param name="command"></param>
        /// <param name="dbCommand"></param>
        /// <param name="conn"></param>
        private static void SetDBParameters(QueryInfo command, DbCommand dbCommand, DbConnection conn)
        {
            DatabaseVersion dbVersion = UtilsBase.GetDBVersion(conn.ServerVersion);
            DbProvider dbProvider = ConnectionServiceProvider.GetProvider(OracleDBProviderType.ODP);
            // The return value parameter is added before all the others, with its direction forced
            // to ReturnValue.
            if (command.HasReturnValue)
            {
                BindVariable bindVar = command.GetReturnValueParameter();
                DbParameter returnParam = dbProvider.GetODPParamFromOmoParam(bindVar.Parameter);
                returnParam.ParameterName = UtilsBase.FormatIdentifier(bindVar.Name);
                returnParam.Direction = ParameterDirection.ReturnValue;
                SetOracleParamSizeAndValue(returnParam, conn, dbVersion);
                dbCommand.Parameters.Add(returnParam);
            }

            foreach (BindVariable bindVar in command.BindVariables.Values)
            {
                // Return values were already added above; variables marked to use their default
                // are left out of the command completely.
                if (!bindVar.Parameter.IsReturnValue && !bindVar.UseDefaultValueForBinding)
                {
                    BindVariable currBV = bindVar;
                    DbParameter param = dbProvider.GetODPParamFromOmoParam(currBV.Parameter);
                    param.ParameterName = UtilsBase.FormatIdentifier(currBV.Name);
                    param.Direction = bindVar.Parameter.DbDirection;
                    param.Value = currBV.Value;
                    // The null flag overrides any value the user entered.
                    if (currBV.UseNullValueForBinding)
                        param.Value = DBNull.Value;
                    SetOracleParamSizeAndValue(param, conn, dbVersion);
                    dbCommand.Parameters.Add(param);
                }
            }
        }
        /// <summary>
		/// Sets the size of output parameters and converts hexadecimal input values of binary parameters to bytes.
		/// </summary>
		/// <param name="orclParam">an Oracle paramter </param>
		public static void SetOracleParamSizeAndValue(DbParameter orclParam, DbConnection conn, DatabaseVersion dbVersion)
        {

            // Sizes are needed only for parameters the database writes back, and only for string
            // and binary types.
            if (orclParam.Direction == ParameterDirection.Output ||
                orclParam.Direction == ParameterDirection.InputOutput || orclParam.Direction == ParameterDirection.ReturnValue)
            {
                if (orclParam.DbType == DbType.AnsiString || orclParam.DbType == DbType.AnsiStringFixedLength ||
                    orclParam.DbType == DbType.String || orclParam.DbType == DbType.StringFixedLength || orclParam.DbType == DbType.Binary)
                {
                    // Before DB_120 the size is MaxFetchSize (4000); from DB_120 on it is 32767.
                    if (dbVersion < DatabaseVersion.DB_120)
                        orclParam.Size = Query.MaxFetchSize;
                    else
                        orclParam.Size = 32767;
                }
            }
            // Input Blob and Raw values arrive as hex text and are converted to bytes, two
            // characters per byte.
            if (orclParam.Direction == ParameterDirection.Input || orclParam.Direction == ParameterDirection.InputOutput)
            {
                DbProvider dbProvider = ConnectionServiceProvider.GetProvider(OracleDBProviderType.ODP);
                string odpDbTypeName = dbProvider.GetParameterProviderDbTypeName(orclParam);
                if (odpDbTypeName.Equals("Blob") || odpDbTypeName.Equals("Raw"))
                {
                    if (orclParam.Value != DBNull.Value)
                    {
                        string stringValue = orclParam.Value.ToString();
                        // For example, "0AFF" becomes {0x0A, 0xFF}. With an odd length the last
                        // character is dropped, and any non-hex pair makes Byte.Parse throw a
                        // FormatException.
                        byte[] baValue = new byte[stringValue.Length / 2];
                        for (int i = 0; i < baValue.Length; i++)
                        {
                            string substr = stringValue.Substring(i * 2, 2);
                            baValue[i] = Byte.Parse(substr, System.Globalization.NumberStyles.HexNumber);
                        }
                        orclParam.Value = baValue;
                    }
                }
            }
        }
        #endregion

        #region "Private Helpers"
        /// <summary>
        ///     Handle the state when the query is disposed
        /// </summary>
        private bool disposed;
        #endregion "Private Helpers"

        /// <summary>
        ///     Gets the SQL string for the desired execution
        /// </summary>
        /// <returns>Current SQL string for this query</returns>
        public override string ToString()
        {
            // Returns the raw statement text exactly as it was parsed.
            return QueryInfo.QueryString;
        }

        #region IDisposable Implementation
        /// <summary>
        /// Public dispose method
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose of resources for the query.
        /// </summary>
        /// <param name="disposing">If this object is explicitly being disposed</param>
        protected virtual void Dispose(bool disposing)
        {
            // A repeated Dispose does nothing; with disposing false the object is only marked as
            // disposed.
            if (!disposed)
            {
                if (disposing)
                {
                    //Dispose Query Result Sets
                    if (QueryResults != null)
                    {
                        // Each stored result is disposed before the dictionary is cleared, so no
                        // reader is left open after Dispose.
                        foreach (var resultSet in QueryResults.Values)
                        {
                            resultSet?.Dispose();
                        }
                    }
                    QueryResults?.Clear();
                }
                disposed = true;
            }
        }
        #endregion
    }
}
