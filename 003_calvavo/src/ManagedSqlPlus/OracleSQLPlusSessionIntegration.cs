/*
 * Connects a SQL*Plus session to the host's communication channel and maps editor selections to
 * parsed commands. InitializeSQLPlusSession creates the session and registers UI handlers, so
 * session output, variable prompts and reconnect prompts come back here and go to the client as
 * events. Output either waits on its command until a batch is flushed, or is sent at once. After
 * each send, a sync function from the session's QueryResultsManager is called, and its result can
 * start aborting the session. Prompt handlers block on the client's reply, and a cancel flag in
 * that reply raises the Cancel event, which the session handles. Methods that use session without
 * a null check need InitializeSQLPlusSession to have run first.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using ZalraNia.Contract;
using ZalraNia.Infrastructure;
using ZalraNia.Services.ScriptExecutionService.Contracts;
using Oracle.VsDevTools.ManagedSqlPlus;
using Oracle.Management.Omo;
using ZalraNia.Services.ScriptExecutionService;
using ZalraNia.Services.Workspace.Contracts;
using ZalraNia.Services.LanguageService.Contracts;
using Oracle.Tools.Shared.Stackparser;

namespace ZalraNia.ManagedSqlPlus
{
    /// <summary>
    /// provides the integration between sqlplus commands executor to produce the expected output either into Oracle output window or into output taget
    /// </summary>
    partial class OracleSQLPlusIntegrator
    {

        #region <Properties>

        /// <summary>
        /// variable points to sqlplus session
        /// </summary>
        public OracleSQLPlusSession session;

        /// <summary>
        /// Set in InitializeSQLPlusSession to report the session's IsCompleted flag. It returns
        /// false while the captured session is null.
        /// </summary>
        private Func<bool> ExecutionFinished;

        /// <summary>
        /// Backing field for HostingProviderService; every outgoing message, data and diagnostic
        /// event is sent through it.
        /// </summary>
        private ICommunicationManager hostingProviderService;
        
        public ICommunicationManager HostingProviderService
        {
            get
            {
                return hostingProviderService;
            }
            set
            {
                hostingProviderService = value;
            }
        }

        /// <summary>
        /// variable points cancel commands
        /// </summary>
        private event EventHandler<EventArgs> Cancel;
        #endregion <Properties>

        #region <Constructors>
        /// <summary>
        /// Only stores the channel and the request parameters; no session exists until
        /// InitializeSQLPlusSession is called.
        /// </summary>
        public OracleSQLPlusIntegrator(ICommunicationManager hostingProviderService, ScriptExecutionRequestParams executionRequestParams)
        {

            HostingProviderService = hostingProviderService;
            ExecutionRequestParams = executionRequestParams;

        }
        /// <summary>
        /// Supplies the OwnerUri and ExecutionId stamped on every outgoing message; Update replaces
        /// it for a new request.
        /// </summary>
        public ScriptExecutionRequestParams ExecutionRequestParams
        {
            get;
            set;
        }
        #endregion <Constructors>

        #region <Methods>

        /// <summary>
        /// Creates and intitializes the sqlplus session
        /// </summary>
        /// <param name="conn">connection</param>
        /// <param name="provider">provider</param>
        /// <param name="tnsAdmin">tns directory path</param>
        /// <param name="walletLocation"> wallet directory path</param>
        /// <param name="queriesDataManager">query</param>
        /// <param name="sqlPlusStartPath">script start path</param>
        /// <param name="ownerScriptPath">script owner path</param>
        /// <param name="enableNoLogMode"> logging mode</param>
        /// <param name="customMessage">welcome message on clear screen command</param>
        /// <param name="connectHandler">connect to database handler</param>
        /// <param name="disconnectHandler">disconnection database handler</param>
        public void InitializeSQLPlusSession(DbConnection conn, DbProvider provider, string tnsAdmin, string walletLocation, ZalraNia.Services.ScriptExecutionService.Queries queriesDataManager, string sqlPlusStartPath, string ownerScriptPath, bool enableNoLogMode, string customMessage = null, SqlPlusConnectEventHandler connectHandler = null, SqlPlusDisconnectEventHandler disconnectHandler = null)
        {

            OracleSQLPlusSession session = new OracleSQLPlusSession(conn, provider, tnsAdmin, walletLocation, queriesDataManager, this, enableNoLogMode, customMessage, ExecutionRequestParams, connectHandler, disconnectHandler);
            this.session = session;
            session.OwnerUri = ownerScriptPath;
            // A non-empty SQLPLUS_STARTPATH in the server config overrides the sqlPlusStartPath
            // argument.
            session.SQLPLUSSTARTPATH = string.IsNullOrEmpty(ZalraNia.Contract.ServerConfig.Instance.General.SQLPLUS_STARTPATH) ? sqlPlusStartPath : ZalraNia.Contract.ServerConfig.Instance.General.SQLPLUS_STARTPATH;
            // Uses the resolved start path, so the config override also sets the base directory.
            session.SetBaseDirectory(session.SQLPLUSSTARTPATH);

            session.SetSessionEnviornment(ZalraNia.Contract.ServerConfig.Instance);

            Logger.Log(OracleSQLPlusConstants.CONNECTED);
            // Reads the captured local, so it reports on the session created here even if the
            // field is reassigned later.
            ExecutionFinished = new Func<bool>(() =>
            {
                bool executed = false;
                if (session != null)
                {
                    executed = session.IsCompleted;
                }
                return executed;
            });

            // CancelScriptRun raises this event. Without this subscription it has no handlers and
            // raising it would throw a NullReferenceException.
            Cancel += this.session.CancelExecutionHandler;

            session.ScriptExecutionFinished += OnScriptExecutionFinished;

            // Each operation name is bound to one handler here; PromptForUserInput and GetPassword
            // share GetUserInput, and all handlers answer through args.ResultProcessor.
            session.UIService.RegisterHandler<bool, QueryOutput>(OracleSQLPlusOperationNames.DisplayInVSOputWindow, DisplayInVsOuputWindow);
            session.UIService.RegisterHandler<bool, OracleSQLPlusISQLCommand>(OracleSQLPlusOperationNames.DisplayBatchedOutputMessage, DisplayBatchedOutputMessage);
            session.UIService.RegisterHandler<object, OracleSQLPlusSubstitutionUserInputEventArg>(OracleSQLPlusOperationNames.PopulateSubstitutionVariable, PromptForSubstitutionVariable);
            session.UIService.RegisterHandler<object, OracleSQLPlusBindVariablesUserInputEventArg>(OracleSQLPlusOperationNames.PopulateBindVariables, PromptForBindVariables);
            session.UIService.RegisterHandler<string, OracleSQLPlusVariableUserInputEventArg>(OracleSQLPlusOperationNames.PromptForUserInput, GetUserInput);
            session.UIService.RegisterHandler<string, OracleSQLPlusVariableUserInputEventArg>(OracleSQLPlusOperationNames.GetPassword, GetUserInput);
            session.UIService.RegisterHandler<string, OracleSQLPlusVariableUserInputEventArg>(OracleSQLPlusOperationNames.PromptForReconnect, PromptToConfirmReconnect);
        }

        private void OnScriptExecutionFinished(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Flushes every message queued on the command as one batched event, then acknowledges with
        /// true.
        /// </summary>
        private void DisplayBatchedOutputMessage(object sender, OracleSQLPlusUIOperationArgs<bool, OracleSQLPlusISQLCommand> args)
        {
            OracleSQLPlusISQLCommand sqlCommand = args.PayLoad;
            BatchSend(sqlCommand);

            args.ResultProcessor?.Invoke(true);
        }

        /// <summary>
        /// Packs all output queued on the command into one batched event with a fresh MessageId,
        /// sends it, clears the queue and then runs the session's sync step.
        /// </summary>
        private void BatchSend(OracleSQLPlusISQLCommand command)
        {
            ScriptExecutionBatchedMessageEventParams message2Send = new ScriptExecutionBatchedMessageEventParams();
            message2Send.OwnerUri = ExecutionRequestParams.OwnerUri;
            message2Send.ExecutionId = ExecutionRequestParams.ExecutionId;
            message2Send.MessageList = new List<IOutputItem>();
            message2Send.MessageId = Guid.NewGuid().ToString();

            // Query output items are rebuilt as message events with this request's OwnerUri and
            // ExecutionId. Any other item is passed through as-is, tagged with the data event's
            // method name.
            foreach (var outputItem in command.OutputMessages)
            {
                if (outputItem is IQueryOutputItem)
                {
                    IQueryOutputItem queryOutput = outputItem as IQueryOutputItem;
                    // SqlQuery takes the item's own query only for history entries (LogInHistory),
                    // otherwise the command's DisplaySQL; a DESCRIBE subtype is marked as a DBMS
                    // query.
                    ScriptExecutionMessageEventParams ob = new ScriptExecutionMessageEventParams
                    {
                        OwnerUri = ExecutionRequestParams.OwnerUri,
                        ExecutionId = ExecutionRequestParams.ExecutionId,
                        QueryId = queryOutput.QueryId,
                        Message = queryOutput.Message,
                        SqlQuery = command != null ? (queryOutput.LogInHistory ? queryOutput.SqlQuery : command.DisplaySQL) : "",
                        QueryType = command != null ? (command.StmtSubType == OracleSQLPlusStmtSubType.G_S_DESCRIBE ? QueryType.DBMS : QueryType.Normal) : QueryType.Normal,
                        MessageType = command.Type,
                        OutputTarget = queryOutput.OutputTarget,
                        Statement = queryOutput.Statement,
                        MessageId = queryOutput.MessageId,
                        LogInHistory = queryOutput.LogInHistory
                    };
                    ob.RequestMessageType = ScriptExecutionMessageEvent.Event.EventedMethodName;
                    message2Send.MessageList.Add(ob);
                }
                else
                {
                    outputItem.RequestMessageType = ScriptExecutionDataEvent.Event.EventedMethodName;
                    message2Send.MessageList.Add(outputItem);
                }
            }
            // Clearing after the list is built means a later flush only carries messages added
            // after this one.
            command.ClearOutputMessages();
            // The sync function is prepared before the event is sent and called after it; its
            // result decides whether the session starts aborting.
            Func<bool> sync = session.QueryResultsManager.PrepareSyncMessage(message2Send);

            // Wait() blocks the calling session thread until the send task completes.
            HostingProviderService.SendEventToChannelAsync<ScriptExecutionBatchedMessageEventParams>(ScriptExecutionBatchedMessageEvent.Event, message2Send).Wait();
            bool unlocked = sync();

            Logger.Log($"Unlocking for message {ScriptExecutionMessageEvent.Event.EventedMethodName}-{message2Send.MessageId}");
            // Aborting starts only when sync reports true and the session has not already been
            // cancelled.
            if (unlocked && !session.CancelScriptExecution)
            {
                session.StartAborting();
            }
        }

        /// <summary>
        /// Routes one piece of session output either into its command's pending batch or straight
        /// to the client.
        /// </summary>
        private void DisplayInVsOuputWindow(object sender, OracleSQLPlusUIOperationArgs<bool, QueryOutput> args)
        {
            bool sendBatched = false;
            // sendBatched ends up true only when there is a command, the output is not an Error,
            // the command has BatchCommandOutput set and the command's CanExecute is true. For
            // example, an Error from a batching command is not batched and flushes everything
            // queued so far.
            if (args.PayLoad.Command != null && args.PayLoad.Type != ScriptExecutionMessageType.Error)
                if (args.PayLoad.Command == null || args.PayLoad.Command.BatchCommandOutput)
                    sendBatched = args.PayLoad.Command != null ? args.PayLoad.Command.CanExecute : true;

            IQueryOutputItem message2Send = new ScriptExecutionMessageEventParams
            {
                OwnerUri = ExecutionRequestParams.OwnerUri,
                ExecutionId = ExecutionRequestParams.ExecutionId,
            };

            // Output without a command gets empty QueryId and SqlQuery and a Normal query type.
            message2Send.QueryId = args.PayLoad.Command != null ? args.PayLoad.Command.Id.ToString() : "";
            message2Send.Message = args.PayLoad.Output;
            message2Send.SqlQuery = args.PayLoad.Command != null ? args.PayLoad.Command.DisplaySQL : "";
            message2Send.QueryType = args.PayLoad.Command != null ? (args.PayLoad.Command.StmtSubType == OracleSQLPlusStmtSubType.G_S_DESCRIBE ? QueryType.DBMS : QueryType.Normal) : QueryType.Normal;
            message2Send.MessageType = args.PayLoad.Type;
            message2Send.OutputTarget = args.PayLoad.OutputTarget;
            message2Send.Statement = args.PayLoad.Statement;
            // Each output line gets its own MessageId, which is also used in the log lines below.
            message2Send.MessageId = Guid.NewGuid().ToString();

            // Batched output is only queued; it goes out on the next DisplayBatchedOutputMessage
            // or on a non-batched output for the same command.
            if (sendBatched)
            {
                args.PayLoad.Command.AddOutputMessages(message2Send);
            }
            else
            {
                // Adding before flushing keeps this message in order after those already queued on
                // the command.
                if (args.PayLoad.Command != null)
                {
                    args.PayLoad.Command.AddOutputMessages(message2Send);
                    BatchSend(args.PayLoad.Command);
                }
                else
                {
                    // The cast always succeeds because message2Send was created as
                    // ScriptExecutionMessageEventParams at 188.
                    ScriptExecutionMessageEventParams sm = message2Send as ScriptExecutionMessageEventParams;
                    Func<bool> sync = session.QueryResultsManager.PrepareSyncMessage(sm);

                    Logger.Log($"Sending message {ScriptExecutionMessageEvent.Event.EventedMethodName}-{message2Send.MessageId}");
                    HostingProviderService.SendEventToChannelAsync<ScriptExecutionMessageEventParams>(ScriptExecutionMessageEvent.Event, message2Send as ScriptExecutionMessageEventParams).Wait();

                    Logger.Log($"Waiting for message {ScriptExecutionMessageEvent.Event.EventedMethodName}-{message2Send.MessageId}");
                    bool unlocked = sync();

                    Logger.Log($"Unlocking for message {ScriptExecutionMessageEvent.Event.EventedMethodName}-{message2Send.MessageId}");
                    if (unlocked && !session.CancelScriptExecution)
                    {
                        // if it is canceled then sqlplus session might be disposed, so on Abort might be null exception since it will try to use it to terminate
                        session.StartAborting();
                    }
                }
            }

            // The UI operation is acknowledged with true whichever path was taken.
            args.ResultProcessor?.Invoke(true);
        }

        /// <summary>
        /// Asks the client for a substitution variable value and blocks until it answers.
        /// </summary>
        private void PromptForSubstitutionVariable(object sender, OracleSQLPlusUIOperationArgs<object, OracleSQLPlusSubstitutionUserInputEventArg> args)
        {
            //populate substitution variables if they exists
            var command = args.PayLoad.Command;
            string prompt = string.Empty;
            // With no prompt text, a default is built from the name; for a variable named DEPT the
            // prompt is "Enter value of DEPT:".
            if (string.IsNullOrEmpty(args.PayLoad.PromptText))
            {
                prompt = "Enter value of " + args.PayLoad.Variable.Name + ":";
            }
            else
            {
                prompt = args.PayLoad.PromptText;
            }
            // The chosen prompt is written back to the payload, so the InputVariable below and any
            // later reader see the same text.
            args.PayLoad.PromptText = prompt;

            var queryDetails = session.QueryResultsManager.GetQuery(command.Id);
            var subsVariable = args.PayLoad.Variable;
            var inputVariable = new ZalraNia.Services.DataExplorer.Contracts.InputVariable { Name = subsVariable.Name, PromptText = args.PayLoad.PromptText, Value = subsVariable.Value, DataType = subsVariable.SQLPlusDataType };

            // Result blocks this thread until the client replies. Item1 is the value and Item2 is
            // a cancel flag.
            var result = session.QueryResultsManager.TakeSubstitutionVariableInput(queryDetails, OperationName.SubstituionVariableInput, inputVariable).Result;

            var subsValue = result.Item1;
            // On cancel the script run is stopped, but the value is still passed to
            // ResultProcessor below.
            if (result.Item2)
                CancelScriptRun();

            if (args.ResultProcessor != null)
            {
                args.ResultProcessor(subsValue);
            }
        }

        /// <summary>
        /// Same pattern as PromptForSubstitutionVariable, but it sends all bind variables of the
        /// command in one request.
        /// </summary>
        private void PromptForBindVariables(object sender, OracleSQLPlusUIOperationArgs<object, OracleSQLPlusBindVariablesUserInputEventArg> args)
        {
            //populate bind variables if they exists
            var command = args.PayLoad.Command;

            var queryDetails = session.QueryResultsManager.GetQuery(command.Id);

            // Blocks on Result until the client returns the values; Item2 set means the user
            // cancelled.
            var output = session.QueryResultsManager.TakeBindVariableInput(queryDetails, OperationName.BindVariableInput, args.PayLoad.Variables).Result;

            var executionResults = output.Item1;
            if (output.Item2)
                CancelScriptRun();


            if (args.ResultProcessor != null)
            {
                args.ResultProcessor(executionResults);
            }
        }

        /// <summary>
        /// method to cancel the ongoing statement execution
        /// </summary>
        public void CancelScriptRun()
        {
            // Raises Cancel for the handler subscribed in InitializeSQLPlusSession; before that
            // method runs there is no handler and this call throws.
            Cancel(this, EventArgs.Empty);
        }
        #endregion <Methods>

        /// <summary>
        /// Wrapper class to represent two types of output message, one with sqlplus command and one without
        /// </summary>
        public class QueryOutput
        {

            /// <summary>
            /// With a command, the message type comes from the command. Without one, cancelMessage
            /// chooses between Cancel and Message.
            /// </summary>
            public QueryOutput(OracleSQLPlusISQLCommand command, bool statement, bool cancelMessage = false)
            : this()
            {
                Command = command;
                Statement = statement;
                if (command != null)
                {
                    Type = command.Type;
                }
                else
                {
                    if (cancelMessage)
                        Type = ScriptExecutionMessageType.Cancel;
                    else
                        Type = ScriptExecutionMessageType.Message;
                }
            }

            /// <summary>
            /// Defaults to an empty string, so output never starts as null.
            /// </summary>
            public string Output { get; set; } = "";

            /// <summary>
            /// Also runs first for the other constructor, which then overwrites Type.
            /// </summary>
            public QueryOutput()
            {
                Type = ScriptExecutionMessageType.Message;
            }

            public ScriptExecutionMessageType Type { get; set; }
            public OracleSQLPlusISQLCommand Command { get; internal set; }
            /// <summary>
            /// Starts at the default value of OutputTarget; only code in the same assembly can set
            /// it.
            /// </summary>
            public OutputTarget OutputTarget { get; internal set; } = default;
            public bool Statement { get; set; }
        }

        /// <summary>
        /// function to fetch the command present at the given selection of the given script
        /// </summary>
        /// <param name="selection">selection position</param>
        /// <param name="ownerUri">file containing the statement</param>
        /// <param name="options">options to parse the selected statement</param>
        /// <returns>sqlplus command at selection</returns>
        internal OracleSQLPlusISQLCommand GetCommandAt(ScriptSelection selection, string ownerUri, StatementParseOptions options)
        {
            OracleSQLPlusISQLCommand sqlCommand = null;
            List<OracleSQLPlusISQLCommand> commands = this.session.GetCommands(ownerUri, options);
            if (commands != null)
            {
                for (int index = 0; index < commands.Count; index++)
                {
                    var currentCommand = commands[index];
                    var nextCommand = (index + 1) < commands.Count ? commands[index + 1] : null;
                    // Column checks are only applied when options are given and ask for them.
                    bool cursorInside = IsCursorInsideCommand(currentCommand, selection, (options == null ? false : options.CheckColumn));
                    bool cursorBetween = IsCursorBetweenCurrentAndNext(currentCommand, nextCommand, selection);
                    if (cursorInside || cursorBetween)
                    {
                        sqlCommand = cursorInside ? currentCommand : nextCommand;
                        break;
                    }
                }
            }
            return sqlCommand;
        }

        /// <summary>
        /// Strict comparisons: a selection on the current command's last line or the next command's
        /// first line is not between them. A null next command, as after the last command, always
        /// gives false.
        /// </summary>
        private bool IsCursorBetweenCurrentAndNext(OracleSQLPlusISQLCommand currentCommand, OracleSQLPlusISQLCommand nextCommand, ScriptSelection selection)
        {
            if (currentCommand != null
                    && nextCommand != null
                    && currentCommand.EndLine < selection.StartLine
                    && nextCommand.StartLine > selection.EndLine)
                return true;
            return false;
        }

        private bool IsCursorInsideCommand(OracleSQLPlusISQLCommand command, ScriptSelection selection, bool checkColumn = false)
        {
            if (command.StartLine <= selection.StartLine && command.EndLine >= selection.EndLine)
            {
                // special check to catch some cases where more of the script is selected in the first line or less
                // of the script is selected in the last line.  We will return false here and let the "between
                // statements" call return true because it really is between statements in those cases.
                if (checkColumn)
                {
                    // check first line (case where too much of the script is selected)
                    if (selection.StartLine == command.StartLine && selection.StartColumn < command.StartColumn)
                    {
                        return false;
                    }

                    // check last line (case where not enough of the script is selected)
                    if (selection.EndLine == command.EndLine && selection.EndColumn > command.EndColumn)
                    {
                        return false;
                    }
                }

                return true;
            }
            return false;
        }

        /// <summary>
        /// When user chooses "Terminate Session" menu item, retort to dropping the connection.
        /// That will cause the user input to shut down.
        /// </summary>
        public void TerminateSession()
        {
            // session is returning an extra prompt in some cases so canceling it
            CancelScriptRun();
            // Cancel runs first, then the session is terminated with false as its argument.
            session.TerminateSession(false);
        }

        /// <summary>
        /// function to parse the selected statement from the given script path
        /// </summary>
        /// <param name="executeParams">execution parameters defining the statement to be parsed</param>
        /// <param name="options">option to parse the statement</param>
        /// <returns>parsed command</returns>
        internal (string, int, OracleSQLPlusISQLCommand) GetContent(ScriptExecutionRequestParams executeParams, StatementParseOptions options = null)
        {
            // Returns the script text to run, the column offset of that text in the document, and
            // the command found at a caret, or null when the selection is a range.
            string script = string.Empty;
            int docColumnOffset = 0;
            bool isCaretSelection = false;
            OracleSQLPlusISQLCommand command = null;
            //check whether the selection is actually selection or its is caret
            if (executeParams.Selection != null)
            {
                // Both ends get the same +1 shift, so the caret test is just whether start and end
                // are the same position.
                var sel = new FilePositionStartAtOne(executeParams.Selection.StartLine + 1, executeParams.Selection.StartColumn + 1);//convert the line starts from 0 to 1
                var selEnd = new FilePositionStartAtOne(executeParams.Selection.EndLine + 1, executeParams.Selection.EndColumn + 1);
                if (selEnd.Equals(sel))
                    isCaretSelection = true;
            }

            // For a range selection, this text is returned unchanged with offset 0 and a null
            // command.
            script = Queries.GetScriptContent(executeParams.ExecutionMode, executeParams.Selection, executeParams.OwnerUri);

            if (isCaretSelection)
            {
                //while used sends only one execute command ,here only one execution can happen based on the select  command range

                //step 1:get the command based on the selection provided
                command = GetCommandAt(executeParams.Selection, script, options);

                // The script is narrowed to the command's original SQL plus its terminator, with
                // CR and LF trimmed from both ends of the terminator.
                if (command != null)
                {
                    //step 2: get the selected command statement to be executed
                    script = command.SQLOrig + command.StatementTerminator.Trim(new char[] { '\r', '\n' });

                    // This changes the caller's Selection in place, so later use of executeParams
                    // sees the whole command's lines.
                    ExpandSelectionAtCursorToIncludeCurrentCommand(executeParams, command);
                    // The offset lets positions in the narrowed script be mapped back to the
                    // document.
                    docColumnOffset = command.AbsoluteStartColumn;
                }
                else //caret is not pointing any statements
                {
                    // A caret in no command and before no later command, such as after the last
                    // one, yields an empty script.
                    script = string.Empty;
                }
            }

            return (script, docColumnOffset, command);
        }

        /// <summary>
        /// Column 1 to int.MaxValue covers every character on the command's lines, whatever their
        /// length.
        /// </summary>
        private static void ExpandSelectionAtCursorToIncludeCurrentCommand(ScriptExecutionRequestParams executeParams, OracleSQLPlusISQLCommand currentCommand)
        {
            executeParams.Selection.StartLine = currentCommand.StartLine;
            executeParams.Selection.EndLine = currentCommand.EndLine;
            executeParams.Selection.StartColumn = 1;
            executeParams.Selection.EndColumn = int.MaxValue;
        }

        /// <summary>
        /// fucntions to fetch the sqlplus command while parsing the given sqlscript 
        /// </summary>
        /// <param name="scriptContent">content of the script file</param>
        /// <param name="text">source type of the script</param>
        /// <returns>parsed sqlplus commands</returns>
        internal List<OracleSQLPlusISQLCommand> FetchParsedQueries(string scriptContent, ScriptSourceType text)
        {
            // Without a session this returns null rather than an empty list.
            if (session != null)
            {
                return session.FetchParsedQueries(scriptContent, text);
            }
            return default;
        }

        /// <summary>
        /// function to execute the script
        /// </summary>
        /// <param name="scriptContent">content of the script file</param>
        /// <param name="text">source type of the script</param>
        internal void ExecuteScript(string scriptContent, ScriptExecutionRequestSource requestSource, ScriptSourceType text)
        {
            // Does nothing when no session has been created.
            if (session != null)
            {
                session.ExecuteScript(scriptContent, text, requestSource);
            }
        }

        /// <summary>
        /// Queues a history entry on the command instead of sending it; it reaches the client with
        /// the command's next flush.
        /// </summary>
        internal void LogQueryToHistoryView(string query, OracleSQLPlusISQLCommand sqlCommand)
        {
            // LogInHistory makes BatchSend keep this trimmed query instead of the command's
            // DisplaySQL; trailing newline characters are removed first.
            IQueryOutputItem messageObject = new ScriptExecutionMessageEventParams
            {
                OwnerUri = ExecutionRequestParams.OwnerUri,
                ExecutionId = ExecutionRequestParams.ExecutionId,
                SqlQuery = query.TrimEnd(Environment.NewLine.ToCharArray()),
                MessageType = ScriptExecutionMessageType.Message,
                LogInHistory = true,
                MessageId = Guid.NewGuid().ToString()
            };
            sqlCommand.AddOutputMessages(messageObject);
        }

        /// <summary>
        /// The parameters are replaced before the session is updated, so messages sent from then on
        /// carry the new OwnerUri and ExecutionId. Needs an existing session.
        /// </summary>
        internal void Update(DbConnection connection, ScriptExecutionRequestParams executeParams, ZalraNia.Services.ScriptExecutionService.Queries queries, string tnsadmin, string walletlocation)
        {
            ExecutionRequestParams = executeParams;
            session.Update(connection, executeParams, queries, tnsadmin, walletlocation);
        }

        /// <summary>
        /// Asks the client to confirm a reconnect and blocks on Result; a cancel flag stops the
        /// script, and the answer is still returned through ResultProcessor.
        /// </summary>
        private void PromptToConfirmReconnect(object sender, OracleSQLPlusUIOperationArgs<string, OracleSQLPlusVariableUserInputEventArg> args)
        {
            var command = args.PayLoad.Command;

            var queryDetails = session.QueryResultsManager.GetQuery(command.Id);
            var result = session.QueryResultsManager.PromptToConfirmReconnect(queryDetails, args.PayLoad.InputVariable).Result;
            var input = result.Item1;
            if (result.Item2)
                CancelScriptRun();
            args.ResultProcessor?.Invoke(input);
        }

        /// <summary>
        /// Sends the diagnostics for the current OwnerUri. Unlike the output sends, this one is not
        /// waited on, so the method returns before delivery.
        /// </summary>
        internal void PublishDiagnostics(List<Diagnostic> diags)
        {
            PublishDiagnosticParameters diagnosticParams = new PublishDiagnosticParameters();
            diagnosticParams.Uri = ExecutionRequestParams.OwnerUri;
            diagnosticParams.Diagnostics = diags.ToArray();
            HostingProviderService.SendEventToChannelAsync<PublishDiagnosticParameters>(PublishDiagnosticEvent.Event, diagnosticParams);
        }
    }
}
