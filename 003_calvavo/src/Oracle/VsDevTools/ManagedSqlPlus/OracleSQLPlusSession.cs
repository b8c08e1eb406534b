using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Text.RegularExpressions;
using Oracle.Management.Omo;
using Oracle.Tools.Shared.Stackparser;
using Oracle.VsDevTools;
using Oracle.VsDevTools.ManagedSqlPlus.Commands;
using ZalraNia.Contract;
using ZalraNia.Infrastructure;
using ZalraNia.ManagedSqlPlus;
using ZalraNia.Services.ScriptExecutionService;
using ZalraNia.Services.ScriptExecutionService.Contracts;

namespace Oracle.VsDevTools.ManagedSqlPlus
{
    /// <summary>Raised when a CONNECT of a script opened a new connection.</summary>
    public delegate void SqlPlusConnectEventHandler(DbConnection connection, string ownerUri, string connectionString, string tnsAdmin, string walletLocation, Dictionary<string, string> connectionInfo);

    /// <summary>Raised when a script closed its connection (DISCONNECT, CONNECT, EXIT).</summary>
    public delegate void SqlPlusDisconnectEventHandler(string ownerUri);

    /// <summary>
    /// Logs the steps of the commands.
    /// </summary>
    internal class OracleSQLPlusTracingService
    {
        public void LogInformationEntry(string message, string method)
        {
            // Writes the entry as "method: message".
            Logger.Log(method + ": " + message);
        }
    }

    /// <summary>
    /// A SQL*Plus session: its connection, its SET options and variables, and the loop running scripts.
    /// </summary>
    internal partial class OracleSQLPlusSession : IEnviornmentProvider, IOracleDbProviderNotify, IDisposable
    {
        private readonly SqlPlusConnectEventHandler m_connectHandler;
        private readonly SqlPlusDisconnectEventHandler m_disconnectHandler;
        private readonly Dictionary<string, OracleSQLPlusSubstitutionVariable> m_defines =
            new Dictionary<string, OracleSQLPlusSubstitutionVariable>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Volatile because the abort flag can be set from another thread while the run loop reads
        /// it.
        /// </summary>
        private volatile bool m_aborting;
        private DbConnection m_serverOutputConnection;

        public OracleSQLPlusSession(DbConnection conn, DbProvider provider, string tnsAdmin, string walletLocation, Queries queriesDataManager,
            OracleSQLPlusIntegrator integrator, bool enableNoLogMode, string customMessage, ScriptExecutionRequestParams executionRequestParams,
            SqlPlusConnectEventHandler connectHandler, SqlPlusDisconnectEventHandler disconnectHandler)
        {
            UilConn = conn;
            Provider = provider;
            TnsAdmin = tnsAdmin;
            WalletLocation = walletLocation;
            QueryResultsManager = queriesDataManager;
            Integrator = integrator;
            EnableNoLogMode = enableNoLogMode;
            CustomMessage = customMessage;
            ExecutionRequestParams = executionRequestParams;
            m_connectHandler = connectHandler;
            m_disconnectHandler = disconnectHandler;
            // UIService is set by its property initializer, which runs before this constructor
            // body.
            BindVariableManager = new OracleSQLPlusBindVariableManager(UIService);
            WatchWarnings();
        }

        #region Properties

        public DbConnection UilConn { get; private set; }

        public DbProvider Provider { get; private set; }

        public string TnsAdmin { get; private set; }

        public string WalletLocation { get; private set; }

        public Queries QueryResultsManager { get; private set; }

        public OracleSQLPlusIntegrator Integrator { get; }

        /// <summary>the script runs without a connection (a bookmark run)</summary>
        public bool EnableNoLogMode { get; }

        /// <summary>header written before the output of a run</summary>
        public string CustomMessage { get; }

        public ScriptExecutionRequestParams ExecutionRequestParams { get; private set; }

        public string OwnerUri { get; set; }

        public string SQLPLUSSTARTPATH { get; set; }

        /// <summary>directory @ and START look into first</summary>
        public string BaseDirectory { get; private set; }

        public OracleSQLPlusUIServiceWrapper UIService { get; } = new OracleSQLPlusUIServiceWrapper();

        public OracleSQLPlusTracingService TracingService { get; } = new OracleSQLPlusTracingService();

        public OracleSQLPlusBindVariableManager BindVariableManager { get; }

        public bool CancelScriptExecution { get; private set; }

        /// <summary>the last SQL statement or PL/SQL block run: the SQL buffer / and RUN run again</summary>
        public OracleSQLPlusSQLCommand LastSqlCommand { get; private set; }

        /// <summary>what WHENEVER SQLERROR set; null goes on</summary>
        public IErrorHandlingCommand SqlErrorHandler { get; set; }

        /// <summary>
        /// Makes the command the SQL buffer without running it (INPUT).
        /// </summary>
        internal void SetSqlBuffer(OracleSQLPlusSQLCommand command)
        {
            LastSqlCommand = command;
        }

        /// <summary>the file SPOOL copies the output to; null when not spooling</summary>
        public string SpoolFile { get; set; }

        /// <summary>what WHENEVER OSERROR set</summary>
        public IErrorHandlingCommand OsErrorHandler { get; set; }

        /// <summary>
        /// Starts true, so the first ExecuteScript call is treated as the outermost one.
        /// </summary>
        public bool IsCompleted { get; private set; } = true;

        public bool IsAborting => m_aborting;

        public event EventHandler ScriptExecutionFinished;

        public OracleSQLPlusSetSQLTerminatorCommand SET_SQLTERMINATOR { get; } = new OracleSQLPlusSetSQLTerminatorCommand();
        public OracleSQLPlusSetBlockTerminatorCommand SET_BLOCKTERMINATOR { get; } = new OracleSQLPlusSetBlockTerminatorCommand();
        public OracleSQLPlusSetSQLPrefixCommand SET_SQLPREFIX { get; } = new OracleSQLPlusSetSQLPrefixCommand();
        public OracleSQLPlusSetSQLBlanklinesCommand SET_SQLBLANKLINES { get; } = new OracleSQLPlusSetSQLBlanklinesCommand();
        public OracleSQLPlusSetCmdsepCommand SET_CMDSEP { get; } = new OracleSQLPlusSetCmdsepCommand();
        public OracleSQLPlusSetDefineCommand SET_DEFINE { get; } = new OracleSQLPlusSetDefineCommand();
        public OracleSQLPlusSetEscapeCommand SET_ESCAPE { get; } = new OracleSQLPlusSetEscapeCommand();
        public OracleSQLPlusSetConcatCommand SET_CONCAT { get; } = new OracleSQLPlusSetConcatCommand();
        public OracleSQLPlusSetTextCommand SET_COLSEP { get; } = new OracleSQLPlusSetTextCommand("COLSEP", " ");
        public OracleSQLPlusSetHeadingCommand SET_COL_HEADING { get; } = new OracleSQLPlusSetHeadingCommand();
        public OracleSQLPlusSetFeedbackCommand SET_FEEDBACK { get; } = new OracleSQLPlusSetFeedbackCommand();
        public OracleSQLPlusSetNumberCommand SET_LINE_SIZE { get; } = new OracleSQLPlusSetNumberCommand("LINESIZE", 80, 1, 32767);
        public OracleSQLPlusSetNumberCommand SET_LONG { get; } = new OracleSQLPlusSetNumberCommand("LONG", 80, 1, 2000000000);
        public OracleSQLPlusSetNumberCommand SET_LOBOFFSET { get; } = new OracleSQLPlusSetNumberCommand("LOBOFFSET", 1, 1, int.MaxValue);
        public OracleSQLPlusSetMarkupCommand SET_MARKUP { get; } = new OracleSQLPlusSetMarkupCommand();
        public OracleSQLPlusSetTextCommand SET_NULL { get; } = new OracleSQLPlusSetTextCommand("NULL", string.Empty);
        public OracleSQLPlusSetRecsepCommand SET_RECSEP { get; } = new OracleSQLPlusSetRecsepCommand();
        public OracleSQLPlusSetUnderlineCommand SET_UNDERLINE { get; } = new OracleSQLPlusSetUnderlineCommand();
        public OracleSQLPlusSetTextCommand SET_INSTANCE { get; } = new OracleSQLPlusSetTextCommand("INSTANCE", "LOCAL");
        public OracleSQLPlusSetTextCommand SET_WORKSHEETNAME { get; } = new OracleSQLPlusSetTextCommand("WORKSHEETNAME", string.Empty);
        public OracleSQLPlusSetBooleanCommand SET_SERVEROUTPUT { get; } = new OracleSQLPlusSetBooleanCommand("SERVEROUTPUT", true);
        public OracleSQLPlusComputeCommand COMPUTE { get; } = new OracleSQLPlusComputeCommand();

        /// <summary>The SET option a parsed SET command changes, null for options the session does not keep.</summary>
        internal OracleSQLPlusSetCommand GetSetOption(OracleSQLPlusStmtSubType subType)
        {
            switch (subType)
            {
                case OracleSQLPlusStmtSubType.G_S_SET_SQLTERMINATOR: return SET_SQLTERMINATOR;
                case OracleSQLPlusStmtSubType.G_S_SET_BLOCKTERMINATOR: return SET_BLOCKTERMINATOR;
                case OracleSQLPlusStmtSubType.G_S_SET_SQLPREFIX: return SET_SQLPREFIX;
                case OracleSQLPlusStmtSubType.G_S_SET_SQLBLANKLINES: return SET_SQLBLANKLINES;
                case OracleSQLPlusStmtSubType.G_S_SET_CMDSEP: return SET_CMDSEP;
                case OracleSQLPlusStmtSubType.G_S_SET_DEFINE: return SET_DEFINE;
                case OracleSQLPlusStmtSubType.G_S_SET_ESCAPE: return SET_ESCAPE;
                case OracleSQLPlusStmtSubType.G_S_SET_CONCAT: return SET_CONCAT;
                case OracleSQLPlusStmtSubType.G_S_SET_COLSEP: return SET_COLSEP;
                case OracleSQLPlusStmtSubType.G_S_SET_HEADING: return SET_COL_HEADING;
                case OracleSQLPlusStmtSubType.G_S_SET_FEEDBACK: return SET_FEEDBACK;
                case OracleSQLPlusStmtSubType.G_S_SET_LINESIZE: return SET_LINE_SIZE;
                case OracleSQLPlusStmtSubType.G_S_SET_LONG: return SET_LONG;
                case OracleSQLPlusStmtSubType.G_S_SET_LOBOFFSET: return SET_LOBOFFSET;
                case OracleSQLPlusStmtSubType.G_S_SET_MARKUP: return SET_MARKUP;
                case OracleSQLPlusStmtSubType.G_S_SET_NULL: return SET_NULL;
                case OracleSQLPlusStmtSubType.G_S_SET_RECSEP: return SET_RECSEP;
                case OracleSQLPlusStmtSubType.G_S_SET_UNDERLINE: return SET_UNDERLINE;
                case OracleSQLPlusStmtSubType.G_S_SET_INSTANCE: return SET_INSTANCE;
                case OracleSQLPlusStmtSubType.G_S_SET_WORKSHEETNAME: return SET_WORKSHEETNAME;
                case OracleSQLPlusStmtSubType.G_S_SET_SERVEROUTPUT: return SET_SERVEROUTPUT;
                // SET options the session does not keep give null, and callers have to handle it.
                default: return null;
            }
        }

        #endregion

        #region Environment

        public void SetBaseDirectory(string path)
        {
            // A null or empty path falls back to the current directory of the process.
            BaseDirectory = string.IsNullOrEmpty(path) ? Directory.GetCurrentDirectory() : path;
        }

        /// <summary>
        /// Takes the settings of the language server that shape a run.
        /// </summary>
        public void SetSessionEnviornment(IOracleLangServerSettingsValues settings)
        {
            // An empty start path leaves BaseDirectory as it was, which can still be null.
            if (!string.IsNullOrEmpty(settings?.General?.SQLPLUS_STARTPATH))
            {
                SetBaseDirectory(settings.General.SQLPLUS_STARTPATH);
            }
        }

        internal void Update(DbConnection connection, ScriptExecutionRequestParams executeParams, Queries queries, string tnsAdmin, string walletLocation)
        {
            // A null connection keeps the current one; the warning handler is registered again in
            // either case.
            UilConn = connection ?? UilConn;
            WatchWarnings();
            ExecutionRequestParams = executeParams;
            QueryResultsManager = queries;
            TnsAdmin = tnsAdmin;
            WalletLocation = walletLocation;
        }

        #endregion

        #region Substitution variables

        internal void Define(string name, object value)
        {
            // Replaces any earlier value. The key keeps the given case while Name is stored in
            // upper case; lookups ignore case either way.
            m_defines[name] = new OracleSQLPlusSubstitutionVariable { Name = name.ToUpperInvariant(), Value = value };
        }

        internal void Undefine(string name)
        {
            // Removing a name that is not defined does nothing.
            m_defines.Remove(name);
        }

        internal OracleSQLPlusSubstitutionVariable GetDefine(string name)
        {
            // Returns null for an undefined name.
            m_defines.TryGetValue(name, out OracleSQLPlusSubstitutionVariable variable);
            return variable;
        }

        internal IEnumerable<OracleSQLPlusSubstitutionVariable> Defines => m_defines.Values;

        /// <summary>
        /// Replaces the &amp;name and &amp;&amp;name references of the command with their DEFINE values,
        /// asking the client for the undefined ones; &amp;&amp; keeps the answer as a DEFINE.
        /// </summary>
        internal void SubstituteVariables(OracleSQLPlusISQLCommand command)
        {
            // Nothing is replaced when SET DEFINE is off, when there is no SQL, or when a SQL
            // command does not support substitution.
            if (!SET_DEFINE.On || command.ModifiedSQL == null || (command is OracleSQLPlusSQLCommand sqlCommand && !sqlCommand.SupportsSubstitution))
            {
                return;
            }
            var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (KeyValuePair<string, List<OracleSQLPlusSubstitutionVariable>> line in command.substitutionVariables)
            {
                foreach (OracleSQLPlusSubstitutionVariable variable in line.Value)
                {
                    // The answer for a name is gathered once per command, even when the name
                    // appears on several lines. Once the run is cancelled, no more prompts are
                    // shown, and references not yet answered stay in the SQL as they are.
                    if (values.ContainsKey(variable.Name) || CancelScriptExecution)
                    {
                        continue;
                    }
                    OracleSQLPlusSubstitutionVariable defined = GetDefine(variable.Name);
                    object value = defined?.Value;
                    if (defined == null)
                    {
                        value = UIService.DoOperation<object, OracleSQLPlusSubstitutionUserInputEventArg>(OracleSQLPlusOperationNames.PopulateSubstitutionVariable,
                            new OracleSQLPlusSubstitutionUserInputEventArg { Command = command, Variable = variable }, true);
                        if (variable.StoreValue)
                        {
                            Define(variable.Name, value);
                        }
                    }
                    // Convert.ToString gives an empty string for a null value, so a variable
                    // defined or answered as null is substituted with nothing.
                    values[variable.Name] = Convert.ToString(value);
                }
            }
            if (values.Count == 0)
            {
                return;
            }
            // The substitution character is escaped because SET DEFINE may choose a character that
            // has a meaning in regular expressions.
            string define = Regex.Escape(SET_DEFINE.SubtitutionCharacter);
            // One or two substitution characters, a word name, then the optional CONCAT
            // terminator, which is taken out together with the name. With '&', both "&x" and "&&x"
            // match the name "x".
            string pattern = define + "{1,2}(?<name>\\w+)" + SET_CONCAT.GetSubtitutionVariableTerminatorExpression() + "?";
            command.ModifiedSQL = Regex.Replace(command.ModifiedSQL, pattern,
                m => values.TryGetValue(m.Groups["name"].Value, out string value) ? value : m.Value);
        }

        #endregion

        #region Connection

        private string m_warning;

        /// <summary>
        /// Keeps the warning the database gives with a statement (a unit created with compilation errors).
        /// </summary>
        public void SetWarningMessage(string msg)
        {
            m_warning = msg;
        }

        /// <summary>
        /// The warning of the last statement, once.
        /// </summary>
        internal string TakeWarning()
        {
            // Reading the warning also clears it, so each warning is reported once.
            string warning = m_warning;
            m_warning = null;
            return warning;
        }

        private void WatchWarnings()
        {
            // Nothing is registered until the session has both a connection and a provider.
            if (UilConn != null && Provider != null)
            {
                Provider.SetDbProviderConnectionInfoMessageHandler(UilConn, this);
            }
        }

        internal void InitializeConnection(string connectionString, string tnsAdmin, string walletLocation, OracleSQLPlusISQLCommand command, string edition)
        {
            // An empty TNS admin or wallet location falls back to the session's current value.
            tnsAdmin = string.IsNullOrEmpty(tnsAdmin) ? TnsAdmin : tnsAdmin;
            walletLocation = string.IsNullOrEmpty(walletLocation) ? WalletLocation : walletLocation;
            // The new connection is opened and its edition is set before UilConn is replaced. If
            // either step throws, the session keeps its previous connection and settings.
            DbConnection connection = Provider.CreateDbProviderConnection(connectionString, tnsAdmin, walletLocation);
            connection.Open();
            if (!string.IsNullOrEmpty(edition))
            {
                using (DbCommand setEdition = connection.CreateCommand())
                {
                    setEdition.CommandText = "ALTER SESSION SET EDITION = " + edition;
                    setEdition.ExecuteNonQuery();
                }
            }
            UilConn = connection;
            // The warning handler is attached to UilConn, so it has to be registered again after
            // UilConn changes.
            WatchWarnings();
            TnsAdmin = tnsAdmin;
            WalletLocation = walletLocation;
            // The keys of the connection string are copied into a case-insensitive map for the
            // connect handler.
            var connectionInfo = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            DbConnectionStringBuilder builder = Provider.CreateDbProviderConnectionStringBuilder(connectionString);
            foreach (string key in builder.Keys)
            {
                connectionInfo[key] = Convert.ToString(builder[key]);
            }
            m_connectHandler?.Invoke(connection, ExecutionRequestParams.OwnerUri, connectionString, tnsAdmin, walletLocation, connectionInfo);
            WriteToOutputWindow(command, OracleSQLPlusConstants.CONNECTED, false, false, false);
        }

        /// <summary>
        /// The schema unqualified names resolve to.
        /// </summary>
        internal string GetCurrentSchema()
        {
            // Needs a connection; UilConn is not checked for null here.
            using (DbCommand current = UilConn.CreateCommand())
            {
                current.CommandText = "SELECT SYS_CONTEXT('USERENV', 'CURRENT_SCHEMA') FROM DUAL";
                return Convert.ToString(current.ExecuteScalar());
            }
        }

        internal void CommitChanges()
        {
            // Does nothing when there is no open connection; the same holds for RollbackChanges.
            if (UilConn != null && UilConn.State == ConnectionState.Open)
            {
                using (DbCommand commit = UilConn.CreateCommand())
                {
                    commit.CommandText = "COMMIT";
                    commit.ExecuteNonQuery();
                }
            }
        }

        internal void RollbackChanges()
        {
            if (UilConn != null && UilConn.State == ConnectionState.Open)
            {
                using (DbCommand rollback = UilConn.CreateCommand())
                {
                    rollback.CommandText = "ROLLBACK";
                    rollback.ExecuteNonQuery();
                }
            }
        }

        internal void CloseConnection()
        {
            if (UilConn == null)
            {
                return;
            }
            // UilConn is cleared before closing, so a second call returns early.
            DbConnection connection = UilConn;
            UilConn = null;
            if (connection.State != ConnectionState.Closed)
            {
                connection.Close();
            }
            // The disconnect handler is raised even when the connection was already closed.
            m_disconnectHandler?.Invoke(ExecutionRequestParams.OwnerUri);
        }

        #endregion

        #region Run

        /// <summary>
        /// Parses the script and runs its commands one by one until the end, a cancel or an abort.
        /// </summary>
        public void ExecuteScript(string script, ScriptSourceType sourceType, ScriptExecutionRequestSource requestSource)
        {
            // A call made while a run is in progress (a nested @ or START script) finds
            // IsCompleted false and counts as nested. Only the outermost call resets the cancel
            // and abort flags, writes CustomMessage, clears the temporary binds and raises
            // ScriptExecutionFinished. A nested call therefore never restarts a run that was
            // cancelled.
            bool nested = !IsCompleted;
            if (!nested)
            {
                CancelScriptExecution = false;
                m_aborting = false;
                IsCompleted = false;
            }
            try
            {
                if (!nested && !string.IsNullOrEmpty(CustomMessage))
                {
                    WriteToOutputWindow(null, CustomMessage, false, false, false);
                }
                using (var parser = new OracleSQLPlusScriptParser(script, this, WorkingMode.ParseAndExecute, sourceType))
                {
                    OracleSQLPlusISQLCommand command;
                    while (!CancelScriptExecution && !m_aborting && (command = parser.Next()) != null)
                    {
                        RunCommand(command);
                    }
                }
            }
            finally
            {
                if (!nested)
                {
                    BindVariableManager.ClearTempVariables();
                    IsCompleted = true;
                    ScriptExecutionFinished?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Pre-executes (substitution, binds), executes and post-executes (output) one command;
        /// an error is reported and the script goes on.
        /// </summary>
        internal void RunCommand(OracleSQLPlusISQLCommand command)
        {
            // The query is registered before running, so a command that fails still has an entry
            // to attach its error output to.
            QueryInfo queryInfo = OracleSQLPlusHelper.ConvertToQueryInfo(command);
            command.LinkQueryInfo = queryInfo;
            QueryResultsManager?.AddQuery(queryInfo);
            try
            {
                command.PreExecute(this);
                if (command.CanExecute && !CancelScriptExecution)
                {
                    if (command.StmtType == OracleSQLPlusStmtType.G_C_SQL || command.StmtType == OracleSQLPlusStmtType.G_C_PLSQL)
                    {
                        // The buffer is set before Execute, so a statement that fails still
                        // becomes the SQL buffer for / and RUN. The "as" cast gives null for a SQL
                        // or PL/SQL command that is not an OracleSQLPlusSQLCommand.
                        LastSqlCommand = command as OracleSQLPlusSQLCommand;
                    }
                    OracleSQLPlusIResultContainer result = command.Execute(this);
                    if (result != null)
                    {
                        result.Command = command;
                        command.PostExecute(this, result);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Log(e);
                command.Type = ScriptExecutionMessageType.Error;
                WriteToOutputWindow(command, OracleSQLPlusHelper.GetErrorMessage(this, e), false, false, false);
                // Only exceptions that are not OracleSQLPlusException, such as database errors,
                // trigger the WHENEVER SQLERROR action. Errors raised by the SQL*Plus commands
                // themselves only report the error and let the script go on.
                if (!(e is OracleSQLPlusException))
                {
                    SqlErrorHandler?.Handle();
                }
            }
            finally
            {
                // Temporary bind variables last for one command; they are cleared even when the
                // command throws.
                BindVariableManager.ClearTempVariables();
            }
            // Batched messages, including the rows queued by SendQueryResult, are sent after the
            // command finishes, even when it failed.
            if (command.OutputMessages.Count > 0)
            {
                UIService.DoOperation<bool, OracleSQLPlusISQLCommand>(OracleSQLPlusOperationNames.DisplayBatchedOutputMessage, command, true);
            }
        }

        /// <summary>
        /// Parses the script without running it.
        /// </summary>
        public List<OracleSQLPlusISQLCommand> FetchParsedQueries(string script, ScriptSourceType sourceType)
        {
            // Parse mode only builds the commands; none of them run.
            using (var parser = new OracleSQLPlusScriptParser(this, WorkingMode.Parse))
            {
                return parser.Parse(script, sourceType);
            }
        }

        /// <summary>
        /// Parses the document of the owner uri with the options.
        /// </summary>
        public List<OracleSQLPlusISQLCommand> GetCommands(string script, StatementParseOptions options)
        {
            using (var parser = new OracleSQLPlusScriptParser(this, WorkingMode.Parse))
            {
                return parser.Parse(script, options);
            }
        }

        /// <summary>
        /// Sends a line of output of the command (or of the run when command is null) to the client.
        /// </summary>
        internal void WriteToOutputWindow(OracleSQLPlusISQLCommand command, string output, bool statement, bool cancelMessage, bool outputWindow)
        {
            // Each line is appended to the spool file before it is sent, opening the file again
            // for each line.
            if (SpoolFile != null)
            {
                File.AppendAllText(SpoolFile, output + Environment.NewLine);
            }
            var queryOutput = new OracleSQLPlusIntegrator.QueryOutput(command, statement, cancelMessage) { Output = output };
            // When outputWindow is false, OutputTarget keeps the default that QueryOutput gives
            // it.
            if (outputWindow)
            {
                queryOutput.OutputTarget = OutputTarget.OutputWindow;
            }
            UIService.DoOperation<bool, OracleSQLPlusIntegrator.QueryOutput>(OracleSQLPlusOperationNames.DisplayInVSOputWindow, queryOutput, true);
        }

        /// <summary>
        /// Turns DBMS_OUTPUT on once for each connection of the session (SERVEROUTPUT ON), off before each block run with SERVEROUTPUT OFF.
        /// </summary>
        internal void EnableServerOutput(bool on)
        {
            // DBMS_OUTPUT is tracked per connection by reference. A new connection from CONNECT
            // does not match, so the output is enabled again on it. Turning output off clears the
            // tracked connection, so the next ON runs the enable block again.
            if (on && ReferenceEquals(m_serverOutputConnection, UilConn))
            {
                return;
            }
            // Needs an open UilConn; this method never checks for null.
            using (DbCommand enable = UilConn.CreateCommand())
            {
                enable.CommandText = on ? "BEGIN DBMS_OUTPUT.ENABLE(NULL); END;" : "BEGIN DBMS_OUTPUT.DISABLE; END;";
                enable.ExecuteNonQuery();
            }
            m_serverOutputConnection = on ? UilConn : null;
        }

        /// <summary>
        /// Keeps the rows of a query as a result of the command and sends its first page to the client.
        /// </summary>
        internal void SendQueryResult(OracleSQLPlusISQLCommand command, DbDataReader reader)
        {
            var textResult = new OracleUILTextQueryResult(Provider);
            List<ZalraNia.ManagedSqlPlus.Support.ColumnMetadata> columns = textResult.GetColumnsFromReader(reader, Provider, false, this);
            string header = OracleUILTextQueryResult.GetHeader(columns, this);
            string rowFormat = OracleUILTextQueryResult.GetDataRecordFormat(columns, SET_LINE_SIZE.LINE_SIZE, SET_COLSEP.Seprator, SET_UNDERLINE.SpecialCharacter, SET_MARKUP.PrintInHTMLFormat);
            // Needs LinkQueryInfo, which RunCommand sets, so this method is only called while a
            // command runs.
            string resultId = QueryResultsManager.AddQueryAndResults(command.LinkQueryInfo, reader, SET_LONG.Value, header, rowFormat, Provider, SET_NULL.NullText);
            if (SpoolFile != null)
            {
                // Blocks until the rows are written to the spool file, before the client message
                // is prepared.
                QueryResultsManager.SaveQueryResultAsync(command.LinkQueryInfo.Id, resultId, SpoolFile).Wait();
            }
            // The first page is not sent here; it is queued on the command and sent when
            // RunCommand finishes.
            ScriptExecutionDataEventParams data = QueryResultsManager.PrepareDataResultsMessage(command.LinkQueryInfo).Result;
            if (data != null)
            {
                data.MessageId = Guid.NewGuid().ToString();
                data.RequestMessageType = ScriptExecutionDataEvent.Event.EventedMethodName;
                command.AddOutputMessages(data);
            }
        }

        /// <summary>
        /// Stops the run after the command in progress.
        /// </summary>
        public void StartAborting()
        {
            // Only the abort flag is set, so the command in progress finishes normally.
            m_aborting = true;
        }

        /// <summary>
        /// Sets both flags: the loop stops, and RunCommand skips executing even a command that has
        /// already been parsed.
        /// </summary>
        public void CancelExecutionHandler(object sender, EventArgs e)
        {
            CancelScriptExecution = true;
            m_aborting = true;
        }

        /// <summary>
        /// Ends the session; with keepConnection false its connection is closed.
        /// </summary>
        public void TerminateSession(bool keepConnection)
        {
            // Cancels first so that the run loop stops before the connection is closed.
            CancelExecutionHandler(this, EventArgs.Empty);
            if (!keepConnection)
            {
                CloseConnection();
            }
        }

        public void Dispose()
        {
            // Only clears the temporary binds; the connection stays as it is.
            BindVariableManager.ClearTempVariables();
        }

        #endregion
    }
}
