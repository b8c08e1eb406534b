/*
 * Holds every statement of one script execution request, runs them in order, and forwards their
 * messages and result pages to the client through the communication manager. Whenever the script
 * needs a reply from the client, such as variable values, a reconnect answer or a message
 * acknowledgement, an unstarted Task acts as a gate. A pending entry holding a handler that starts
 * the gate is registered under the query id or message id, and the executing thread then blocks on
 * the gate. The reply handler claims that entry once through GetPendingOracleTask. Two
 * cancellation sources are shared with every Query and QueryResult created here. PopulateQueries
 * must run before ExecuteQueriesAsync.
 */
using Oracle.Management.Omo;
using Oracle.Tools.Shared.Stackparser;
using Oracle.VsDevTools.ManagedSqlPlus;
using ZalraNia.Infrastructure;
using ZalraNia.Localization;
using ZalraNia.Services.DataExplorer;
using ZalraNia.Services.DataExplorer.Contracts;
using ZalraNia.Services.ScriptExecutionService.Contracts;
using ZalraNia.Services.Workspace.Contracts;
using ZalraNia.Utilities;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ZalraNia.Services.ScriptExecutionService
{
    /// <summary>
    /// Queries class for script execution on a connection. This class is a collection of query instances and provides management functionality for the queries.
    /// </summary>
    public class Queries : IDisposable
    {
        /// <summary>
        /// Query ids in the order PopulateQueries created them; ExecuteQueriesAsync walks this
        /// list, not the dictionary. Queries stored by AddQuery are never added here, so they are
        /// never run by ExecuteQueriesAsync.
        /// </summary>
        private List<string> QueryOrder;

        /// <summary>
        /// Pending reply gates, keyed by query id for user input and by message id for
        /// acknowledgements. GetPendingOracleTask removes an entry as it returns it, so each entry
        /// can be claimed only once.
        /// </summary>
        private ConcurrentDictionary<string, OracleTask> AllPendingOracleTasks = new ConcurrentDictionary<string, OracleTask>();

        /// <summary>
        /// Becomes null after Dispose, so the instance must not be used once disposed.
        /// </summary>
        private ConcurrentDictionary<string, Query> AllQueries;

        /// <summary>
        /// Its token is passed to every Query and QueryResult and to every reply gate. Cancelling
        /// it ends ExecuteQueriesAsync at the next check and makes blocked waits throw
        /// OperationCanceledException.
        /// </summary>
        private CancellationTokenSource QueryCancelTokenSrc = new CancellationTokenSource();

        /// <summary>
        /// Kept apart from the query source so that CancelDataRead can stop data reads while query
        /// execution continues.
        /// </summary>
        private CancellationTokenSource DataCancelTokenSrc = new CancellationTokenSource();

        private ScriptExecutionRequestParams ExecutionRequestParams;

        /// <summary>
        /// Holds the value returned by the most recent Query.ExecuteAsync; false ends the execution
        /// loop and makes QueryCancelled true.
        /// </summary>
        private bool ContinueExecutingQueries = true;

        /// <summary>
        /// Makes Cancel run its steps at most once per instance.
        /// </summary>
        private bool Cancelled = false;

        /// <summary>
        /// Set to true by ExecuteQueriesAsync only when the loop finishes without an early return;
        /// once it is true, CancelQueryExecution throws.
        /// </summary>
        public bool HasExecuted { get; set; }

        private ZalraNia.Contract.ICommunicationManager HostingProviderService { get; }

        /// <summary>
        /// Milliseconds passed to Task.Wait in PrepareSyncMessage, so an acknowledgement is awaited
        /// for at most 30 seconds.
        /// </summary>
        private readonly int ACKNOWLEDGEMENT_TIMEOUT = 30000;

        /// <summary>
        /// QueryCancelled indicates if the execution has been cancelled.
        /// </summary>
        internal bool QueryCancelled
        {
            get
            {
                // False once execution has finished. Before that it is true when Dispose has
                // nulled the source, when cancellation was requested, or when the last query
                // returned false.
                return !HasExecuted && (QueryCancelTokenSrc == null || QueryCancelTokenSrc.IsCancellationRequested || !ContinueExecutingQueries);
            }
        }

        internal bool DebugConnectionCreated { get; set; }

        /// <summary>
        /// Initializes an instance of the class.
        /// </summary>
        /// <param name="executionRequestParams">Parameters of the script execution request.</param>
        /// <param name="hostingProviderService">Service used to send events to the client.</param>
        public Queries(ScriptExecutionRequestParams executionRequestParams, ZalraNia.Contract.ICommunicationManager hostingProviderService)
        {
            // The pending-task dictionary and both cancellation sources come from field
            // initialisers, so the instance is ready for PopulateQueries or AddQuery as soon as it
            // is constructed.
            this.QueryOrder = new List<string>();
            this.AllQueries = new ConcurrentDictionary<string, Query>();
            this.ExecutionRequestParams = executionRequestParams;
            this.HostingProviderService = hostingProviderService;
        }

        /// <summary>
        /// Removes and returns the gate registered under the id, or null when the id was never
        /// registered or has already been claimed. The caller then completes the returned task.
        /// </summary>
        public OracleTask GetPendingOracleTask(string queryId)
        {
            AllPendingOracleTasks.TryRemove(queryId, out OracleTask waitToken);
            return waitToken;
        }

        /// <summary>
        /// Creates one Query per QueryInfo, in list order. Each query gets a freshly generated GUID
        /// as its id rather than QueryInfo.Id, so duplicate QueryInfo entries still become separate
        /// queries. An empty list leaves nothing to run.
        /// </summary>
        internal void PopulateQueries(List<QueryInfo> queries, DebugSessionProps debugSessionProps)
        {
            Logger.Log($"Populating queries, OwnerUri-{ExecutionRequestParams.OwnerUri} ExecutionId-{ExecutionRequestParams.ExecutionId}");
            foreach (QueryInfo queryInfo in queries)
            {
                // This generated id is the key used by AllQueries, by QueryOrder and by every
                // later event sent for this query.
                string queryId = Guid.NewGuid().ToString();
                Query query = new Query(this.ExecutionRequestParams.OwnerUri, this.ExecutionRequestParams.ConnectionUri, this.ExecutionRequestParams.ExecutionId, queryId, queryInfo, this.QueryCancelTokenSrc.Token, this.DataCancelTokenSrc.Token, debugSessionProps, this);
                AllQueries.TryAdd(query.QueryId, query);
                QueryOrder.Add(query.QueryId);
            }
        }

        /// <summary>
        /// Gets the content of the PLSQL script.
        /// </summary>
        /// <returns>string</returns>
        public static string GetScriptContent(ScriptExecutionMode mode, ScriptSelection selection, string ownerUri)
        {
            // Returns the text to run for a document. An unknown ownerUri yields an empty string.
            // Selection mode with a null selection yields the whole file, as does every mode other
            // than Selection.
            string contents = string.Empty;
            FilePositionStartAtOne startPosition = null;
            FilePositionStartAtOne endPosition = null;
            PLSQLScriptFile currentFile = ZalraNia.Infrastructure.LanguageServerHost.Instance.ServiceRegistry.GetService<ZalraNia.Services.Workspace.WorkspaceService>().Workspace.GetExistingFile(ownerUri);
            if (currentFile != null)
            {
                switch (mode)
                {
                    case ScriptExecutionMode.Selection:
                        {
                            if (selection != null)
                            {
                                startPosition = new FilePositionStartAtOne(selection.StartLine + 1, selection.StartColumn + 1);
                                endPosition = new FilePositionStartAtOne(selection.EndLine + 1, selection.EndColumn + 1);
                                // A selection whose start equals its end is a bare caret with no
                                // selected text, so the whole file is run instead.
                                if (endPosition.Equals(startPosition))
                                {
                                    contents = currentFile.Contents;
                                }
                                else
                                {
                                    contents = currentFile.GetFileContentBetweenRange(new FileRangeStartAtOne(startPosition, endPosition));
                                }
                            }
                            else
                            {
                                contents = currentFile.Contents;
                            }
                            break;
                        }
                    default:
                        {
                            contents = currentFile.Contents;
                            break;
                        }
                }
            }

            return contents;
        }

        /// <summary>
        /// Gathers plain text output for a query under the single key EMPTYGUID. The query is found
        /// by QueryInfo.Id, so this matches queries stored under that id, as AddQuery stores them.
        /// Queries created by PopulateQueries use generated ids instead. Nothing happens when no
        /// query matches.
        /// </summary>
        internal void AppendTextResults(QueryInfo queryInfo, string output)
        {
            string queryId = queryInfo.Id;
            this.AllQueries.TryGetValue(queryId, out Query query);

            if (query != null)
            {
                QueryResult existingResult = null;
                if (query.QueryResults != null && query.QueryResults.Count > 0)
                {
                    query.QueryResults.TryGetValue(OracleSQLPlusConstants.EMPTYGUID, out existingResult);
                }

                if (existingResult == null)
                {
                    existingResult = new QueryResult(queryInfo, output);
                    // The results dictionary may be null at this point, so it is created before
                    // the text result is added.
                    query.QueryResults = query.QueryResults ?? new ConcurrentDictionary<string, QueryResult>();
                    query.QueryResults.TryAdd(OracleSQLPlusConstants.EMPTYGUID, existingResult);
                }

                existingResult.Append(output);
            }
        }

        /// <summary>
        /// Asks the client for bind variable values and blocks until the client answers. The
        /// handler stored on the pending entry copies the reply into the captured locals and starts
        /// the gate task. Wait then returns, or throws OperationCanceledException if the query
        /// token is cancelled first. Unlike the substitution prompt, this wait has no timeout.
        /// </summary>
        internal async Task<(List<InputVariable>, bool)> TakeBindVariableInput(Query query, OperationName operationName, List<InputVariable> inputVariables)
        {
            Logger.Log("TakeBindVariableInput- Prompt for bind varialbes");
            List<InputVariable> userInput = null;
            bool cancelScriptExecution = false;
            // The task body only logs; the task exists so that Wait has something to block on
            // until the reply handler starts it.
            Task takeInputFromUser = new Task(() =>
            {
                Logger.Log("TakeBindVariableInput- Received bind variable input from user");

            }, this.QueryCancelTokenSrc.Token);

            Func<UserInputParams, UserInputParams> handlerToTakeInput = (UserInputParams input) =>
              {
                  userInput = input.inputVariables;
                  cancelScriptExecution = input.CancelScript;
                  takeInputFromUser.Start();
                  return input;
              };

            Logger.Log("TakeBindVariableInput- Send request to client to prompt for varibles");
            await SendUserInputEvent(query, takeInputFromUser, handlerToTakeInput, this.ExecutionRequestParams.OwnerUri, operationName, inputVariables);
            // This blocks the calling thread synchronously. The captured userInput and
            // cancelScriptExecution are read only after the handler has set them and started the
            // task.
            takeInputFromUser.Wait(this.QueryCancelTokenSrc.Token);
            Logger.Log("TakeBindVariableInput- Prompt for bind varialbes returned");

            return (userInput, cancelScriptExecution);
        }

        /// <summary>
        /// Asks the client for one substitution variable and returns its value together with the
        /// client's cancel flag. The wait is bounded by the query's SubstitutionVariableTimeOut. On
        /// timeout an ArgumentException with the localized timeout message ends execution.
        /// </summary>
        internal async Task<(object, bool)> TakeSubstitutionVariableInput(Query query, OperationName operationName, InputVariable inputVariable)
        {
            object userInput = string.Empty;
            bool cancelScriptExecution = false;
            Task takeInputFromUser = new Task(() =>
            {
                Logger.Log($"Received input from user for , OwnerUri-{ExecutionRequestParams.OwnerUri} for ExecutionId-{ExecutionRequestParams.ExecutionId}");

            }, this.QueryCancelTokenSrc.Token);

            Func<UserInputParams, UserInputParams> handlerToTakeInput = (UserInputParams input) =>
            {
                // Takes the value of the first returned variable. If the reply has no variables,
                // or the first value is null, the result is null rather than the initial empty
                // string.
                userInput = input.inputVariables.Count > 0 && input.inputVariables[0].Value != null ? input.inputVariables[0].Value : null;
                cancelScriptExecution = input.CancelScript;
                takeInputFromUser.Start();
                return input;
            };

            await SendUserInputEvent(query, takeInputFromUser, handlerToTakeInput, this.ExecutionRequestParams.OwnerUri, operationName, new List<InputVariable>() { inputVariable });

            // This Wait overload returns false when the timeout elapses and throws when the query
            // token is cancelled.
            if (!takeInputFromUser.Wait(query.SubstitutionVariableTimeOut, this.QueryCancelTokenSrc.Token))
            {
                Logger.Log("User input timed out. Cancelling execution");
                throw new ArgumentException(LocalizedResources.UserInputTimedOut);
            }

            return (userInput, cancelScriptExecution);
        }

        /// <summary>
        /// Asynchronously executes all the queries in this instance.
        /// </summary>
        internal async Task ExecuteQueriesAsync()
        {
            // Runs each query in QueryOrder one after another, checking for cancellation before
            // each one. After each query it sends that query's message event, then stops if
            // execution was cancelled or the query asked to stop. Otherwise it pushes the first
            // page of data, or the bind variable output, to the client.
            Logger.Log($"Executing queries, OwnerUri-{ExecutionRequestParams.OwnerUri} ExecutionId-{ExecutionRequestParams.ExecutionId}");
            foreach (string queryId in QueryOrder)
            {
                if (this.QueryCancelTokenSrc.IsCancellationRequested)
                {
                    return;
                }

                // The indexer throws if the id has been removed, for example by Clear(queryId)
                // during the run.
                Query query = AllQueries[queryId];

                this.ContinueExecutingQueries = await query.ExecuteAsync();

                // The message event is sent before the stop check, so the client still receives
                // the messages of the statement that ended the run.
                if (query.QueryEventParams != null)
                {
                    // Send a message event for records affected or sqlplus messages
                    await  this.HostingProviderService.SendEventToChannelAsync<ScriptExecutionMessageEventParams>(ScriptExecutionMessageEvent.Event, query.QueryEventParams);
                }

                // The null test covers a source set to null by Dispose while execution was
                // awaiting.
                if (this.QueryCancelTokenSrc == null || this.QueryCancelTokenSrc.IsCancellationRequested || !this.ContinueExecutingQueries)
                {
                    return;
                }

                if (query.HasExecuted)
                {
                    if (query.QueryInfo.QueryType == QueryType.Select || query.QueryInfo.QueryType == QueryType.Desc|| query.QueryInfo.QueryType == QueryType.Browse)
                    {
                        if (query.QueryResults != null)
                        {
                            string sqlQuery = query.QueryInfo.QueryString;
                            if (query.QueryResults.Count > 0)
                            {
                                // Only the first entry the results dictionary enumerates is pushed
                                // here. Other results are fetched later through
                                // FetchAndSendQueryResultAsync using their result id.
                                string queryResultId = query.QueryResults.ElementAt(0).Key;
                                QueryResult queryResult = query.QueryResults[queryResultId];

                                ScriptExecutionDataEventParams dataParams = new ScriptExecutionDataEventParams
                                {
                                    OwnerUri = this.ExecutionRequestParams.OwnerUri,
                                    ExecutionId = query.ExecutionId,
                                    QueryId = query.QueryId,
                                    QueryResultId = queryResultId,
                                    SqlQuery = !string.IsNullOrEmpty(sqlQuery) ? !sqlQuery.EndsWith(";") ? (sqlQuery + ";") : sqlQuery : sqlQuery,
                                    StartIndex = 1,
                                    EndIndex = query.QueryInfo.QueryType == QueryType.Browse ? this.ExecutionRequestParams.ShowDataFetchSize : ZalraNia.Contract.ServerConfig.LanguageServerSettings.OracleLangServerSettingValues.QueryExecutionSettings.ResultSetSettings.PageSize + 1
                                };

                                // The send method is passed as a delegate, so the result reader
                                // can emit data events itself while reading. The final data event
                                // with the page is sent afterwards.
                                dataParams.QueryResult = await queryResult.GetQueryResultAsync(this.HostingProviderService.SendEventToChannelAsync<ScriptExecutionDataEventParams>, dataParams);
                                if (queryResult.QueryInfo.QueryType == QueryType.Desc)
                                {
                                    dataParams.SqlQueryType = ScriptResultQueryType.Describe;
                                }
                                dataParams.RowNumColumName = queryResult.RowNumColumnName;
                                await this.HostingProviderService.SendEventToChannelAsync<ScriptExecutionDataEventParams>(ScriptExecutionDataEvent.Event, dataParams);
                                
                            }
                        }
                    }
                    else if(query.QueryInfo.QueryType == QueryType.CodeObject || query.QueryInfo.QueryType == QueryType.RunCommand)
                    {
                        // Code object and run-command results reach the client as their bind
                        // variables over CodeObjectOutputEvent. Nothing waits for a reply here,
                        // unlike TakeInputFromUser.
                        UserInputParams inputParams = new UserInputParams
                        {
                            ExecutionId = this.ExecutionRequestParams.ExecutionId,
                            QueryId = query.QueryId,
                            QueryString=query.QueryInfo.QueryString,
                            OwnerUri = this.ExecutionRequestParams.OwnerUri,
                            OperationName = OperationName.RunCodeObject
                        };
                        foreach (BindVariable bindVariable in query.QueryInfo.BindVariables.Values)
                        {
                            inputParams.inputVariables.Add(new InputVariable(bindVariable));
                        }
                        await this.HostingProviderService.SendEventToChannelAsync<UserInputParams>(CodeObjectOutputEvent.Event, inputParams);
                    }
                    
                }
            }

            // Reached only when every query ran without an early return.
            HasExecuted = true;
        }

       
        /// <summary>
        /// Registers an acknowledgement gate under the message's MessageId and returns a function
        /// that blocks on it. Because the entry exists before the function is called, an
        /// acknowledgement that arrives early still finds it. The function returns true to abort in
        /// three cases: the client asked to abort, 30 seconds passed, or the query token was
        /// cancelled.
        /// </summary>
        internal Func<bool> PrepareSyncMessage(IAcknowledgableMessage queryEventParams)
        {
            bool abortSession = false;
            Task taskToAcknowledgeMessage = new Task(() =>
            {
                Logger.Log($"Received input from user for , OwnerUri-{ExecutionRequestParams.OwnerUri} for ExecutionId-{ExecutionRequestParams.ExecutionId}");
                Logger.Log("Unblocking execution on task is completed Acknowledgement of MessagId=" + queryEventParams.MessageId);
            }, this.QueryCancelTokenSrc.Token);

            // Called by the reply handler with the client's abort decision. The gate is started
            // only when CanStartTask allows it.
            Action<bool> acknowledgeMessageReceived = (bool abortUserDecision) =>
             {
                 abortSession = abortUserDecision;
                 Logger.Log("Unblocking execution starting Acknowledgement task of MessagId=" + queryEventParams.MessageId);
                 if (taskToAcknowledgeMessage.CanStartTask())
                 {
                     taskToAcknowledgeMessage.Start();
                 }
             };
            OracleWaitForAcknowledgmentTask acknowledgementToken = new OracleWaitForAcknowledgmentTask();
            acknowledgementToken.ExecutionId = queryEventParams.ExecutionId;
            acknowledgementToken.CallableHandlerToAcknowledgeMessage = acknowledgeMessageReceived;
            acknowledgementToken.WaitingTaskHandle = taskToAcknowledgeMessage;
            acknowledgementToken.CancelToken = this.QueryCancelTokenSrc.Token;
            acknowledgementToken.OwnerUri = queryEventParams.OwnerUri;
            acknowledgementToken.MessageId = queryEventParams.MessageId;
            // TryAdd leaves an existing entry in place, so a repeated MessageId keeps the first
            // gate registered.
            AllPendingOracleTasks.TryAdd(acknowledgementToken.MessageId, acknowledgementToken);
            return () =>
            {
                Logger.Log("Blocking for message " + ScriptExecutionMessageEvent.Event.EventedMethodName + "-" + queryEventParams.MessageId);
                try
                {
                    // Wait returns false on timeout, which is treated the same as the client
                    // choosing to abort.
                    if (!taskToAcknowledgeMessage.Wait(ACKNOWLEDGEMENT_TIMEOUT, this.QueryCancelTokenSrc.Token))
                    {
                        abortSession = true;
                        Logger.Log("Unblocking for message timeout " + ScriptExecutionMessageEvent.Event.EventedMethodName + "-" + queryEventParams.MessageId);
                    }
                }
                catch (OperationCanceledException e)
                {
                    Logger.Log("Unblocking for message timeout " + ScriptExecutionMessageEvent.Event.EventedMethodName + "-" + queryEventParams.MessageId);
                    Logger.Log(e);
                    abortSession = true;
                }
                return abortSession;
            };
        }
        /// <summary>
        /// Sends all of a code object's bind variables to the client and blocks without a timeout
        /// until the client answers. Only the cancel flag of the reply is read here. A cancel from
        /// the client becomes an exception carrying the localized cancelled-by-user message.
        /// </summary>
        internal async Task TakeInputFromUser(Query query)
        {
            bool userInputCancelled = false;
            Task takeInputFromUser = new Task(() =>
            {
                Logger.Log($"Received input from user for , OwnerUri-{ExecutionRequestParams.OwnerUri} for ExecutionId-{ExecutionRequestParams.ExecutionId}");
                Logger.Log("Unblocking execution on Acknowledgement of QueryId=" + query.QueryId);
            }, this.QueryCancelTokenSrc.Token);

            Func<UserInputParams, UserInputParams> handlerToTakeInput = (UserInputParams userInput) =>
            {
                userInputCancelled = userInput.CancelScript;
                takeInputFromUser.Start();
                return userInput;
            };

            // Turns every bind variable of the query into an InputVariable, in the order the
            // BindVariables dictionary enumerates them.
            var inputVariables = query.QueryInfo.BindVariables.Select<KeyValuePair<string, BindVariable>, InputVariable>(val => new InputVariable(val.Value)).ToList();
            await SendUserInputEvent(query, takeInputFromUser, handlerToTakeInput, this.ExecutionRequestParams.OwnerUri, OperationName.RunCodeObject, inputVariables);

            Logger.Log("Blocking execution on Acknowledgement of QueryId=" + query.QueryId);
            takeInputFromUser.Wait(this.QueryCancelTokenSrc.Token);
            if (userInputCancelled)
            {
                Logger.Log("User input cancelled. Cancelling execution");
                throw new Exception(LocalizedResources.MsgCancelledByUser);
            }
        }


        /// <summary>
        /// Clear and cancel an existing query
        /// </summary>
        internal void Clear(string queryId)
        {
            // The pending gate is finished first so that any thread blocked on this query is
            // released before the query is removed and disposed.
            ClearPendingTaskForQuery(queryId);
            this.AllQueries.TryRemove(queryId, out Query query);
            query?.Dispose();
        }

        /// <summary>
        /// Clear and cancel existing queries
        /// </summary>
        internal void Clear()
        {
            // Pending gates are released before the collections are emptied. Unlike
            // Clear(queryId), the removed Query objects are not disposed here.
            CancelAllOutStandingTasks();
            this.AllQueries.Clear();
            AllPendingOracleTasks.Clear();
        }

        /// <summary>
        /// Freeup acknowledment and user input waiting tasks
        /// </summary>
        internal void CancelAllOutStandingTasks()
        {
            // Entries are removed during this loop, which enumeration of a ConcurrentDictionary
            // allows. A failure on one entry is logged and the remaining entries are still
            // processed.
            foreach (KeyValuePair<string, OracleTask> pendingTask in this.AllPendingOracleTasks)
            {
                try
                {
                    ClearPendingTaskForQuery(pendingTask.Key);
                }
                catch (Exception e)
                {
                    Logger.Log("CancelAllOutStandingTasks - Error on clearing pending tasks");
                    Logger.Log(e);
                }
            }
        }

        private void ClearPendingTaskForQuery(string queryId)
        {
            // Claiming through GetPendingOracleTask means an entry already taken by a client reply
            // is skipped rather than finished twice.
            OracleTask pendingTaskForQueryId = GetPendingOracleTask(queryId);
            if (pendingTaskForQueryId != null)
            {
                pendingTaskForQueryId.FinishTask(false);
            }
        }

        /// <summary>
        /// Registers a user-input gate under the query id and then sends UserInputRequiredEvent
        /// with the query text and the variables. Registering before sending lets a fast reply find
        /// the entry. With a single key per query, a second request for the same query while the
        /// first is still pending does not replace the first entry.
        /// </summary>
        private async Task SendUserInputEvent(Query query, Task task, Func<UserInputParams, UserInputParams> waitingForUserInput, string ownerUri, OperationName operation, List<InputVariable> inputVariables)
        {

            var oraclePausedTask = new OracleWaitForUserInputTask();
            oraclePausedTask.Query = query;
            oraclePausedTask.ExecutionId = query.ExecutionId;
            oraclePausedTask.HandlerToFinishWaitingTask = waitingForUserInput;
            oraclePausedTask.WaitingTaskHandle = task;
            oraclePausedTask.CancelToken = this.QueryCancelTokenSrc.Token;
            oraclePausedTask.OwnerUri = ownerUri;
            oraclePausedTask.MessageId = query.QueryId;

            AllPendingOracleTasks.TryAdd(query.QueryId, oraclePausedTask);

            var userInputParam = new UserInputParams();
            userInputParam.QueryId = query.QueryId;
            userInputParam.ExecutionId = query.ExecutionId;
            userInputParam.QueryString = query.QueryInfo.QueryString;
            userInputParam.OwnerUri = ownerUri;
            userInputParam.OperationName = operation;
            
            foreach(var variable in inputVariables)
            {
                userInputParam.inputVariables.Add(variable);
            }

            // The request parameters are stored on the pending entry as well as sent, so the reply
            // handler can reach them.
            oraclePausedTask.UserInputParams = userInputParam;

            await this.HostingProviderService.SendEventToChannelAsync<UserInputParams>(UserInputRequiredEvent.Event, userInputParam);
        }

        /// <summary>
        /// Sends a cancel request to the query
        /// </summary>
        internal void CancelQueryExecution()
        {
            // Once every query has run, cancelling is reported as an error; Cancel catches this
            // case and only logs it.
            if (HasExecuted)
            {
                throw new QueryAlreadyCancelledException(LocalizedResources.QueryAlreadyCancelled);
            }

            // The null-conditional covers a source already cleared by Dispose.
            this.QueryCancelTokenSrc?.Cancel();
        }

        internal void CancelDataRead()
        {
            this.DataCancelTokenSrc?.Cancel();
        }

        /// <summary>
        /// Cancel the query and all of the queries.
        /// </summary>
        internal void Cancel()
        {
            // Cancels execution, then data reads, then every save operation. Each step has its own
            // try so that one failure does not skip the others, and the Cancelled flag makes
            // repeated calls do nothing.
            if (!this.Cancelled)
            {
                this.Cancelled = true;
                try
                {
                    CancelQueryExecution();
                }
                catch (QueryAlreadyCancelledException e)
                {

                    Logger.Log(e);
                }
                catch (Exception e)
                {
                    Logger.Log(e);
                }

                try
                {
                    CancelDataRead();
                }
                catch (Exception e)
                {
                    Logger.Log(e);
                }

                try
                {
                    // Empty ids select every result of every query.
                    CancelSaveOperations(string.Empty, string.Empty);
                }
                catch (Exception e)
                {
                    Logger.Log(e);
                }
            }

        }

        /// <summary>
        /// With an empty QueryId, every result of every stored query has its save cancelled.
        /// Otherwise only the named query is asked to cancel the save of QueryResultId. An unknown
        /// QueryId is ignored.
        /// </summary>
        internal void CancelSaveOperations(string QueryId, string QueryResultId)
        {
            if (AllQueries != null)
            {
                if (string.IsNullOrEmpty(QueryId))
                {
                    foreach (var query in AllQueries.Values)
                    {
                        foreach (var queryResult in query.QueryResults.Values)
                        {
                            queryResult?.CancelSaveOperation();
                        }

                    }
                }
                else
                {
                    if (AllQueries.TryGetValue(QueryId, out var result))
                    {
                        result.CancelSaveOperation(QueryResultId);
                    }
                }

            }
        }
        /// <summary>
        /// Sends one requested page of a stored result. When BindVariableId names a stored query,
        /// the result is looked up under that query rather than under QueryId, but the event sent
        /// back keeps the request's QueryId. The method throws when the query is missing, has not
        /// executed, or has no result with the given id.
        /// </summary>
        public async Task FetchAndSendQueryResultAsync(ScriptExecutionDataBatchRequestParams dataBatchParams)
        {
            (bool isBindVar, Query bindVariableMatchingQuery)= IsBindVariableFetched(dataBatchParams.BindVariableId);
           
            string queryId = dataBatchParams.QueryId;
            string queryResultId = dataBatchParams.QueryResultId;
            
            if (isBindVar)
            {
                queryId = dataBatchParams.BindVariableId;
            }

            if (!AllQueries.TryGetValue(queryId, out Query query))
            {
                throw new Exception(LocalizedResources.QueryNotFound);
            }
            
            if (!query.HasExecuted || query.QueryResults == null)
            {
                throw new Exception(LocalizedResources.QueryNotExecuted);
            }
            if (!query.QueryResults.TryGetValue(queryResultId, out var queryResult))
            {
                throw new Exception(LocalizedResources.QueryNotExecuted);
            }
            
            ScriptExecutionDataEventParams dataParams = new ScriptExecutionDataEventParams
            {
                OwnerUri = dataBatchParams.OwnerUri,
                QueryId = dataBatchParams.QueryId,
                SqlQuery = queryResult.Name,
                ExecutionId = dataBatchParams.ExecutionId,
                QueryResultId = dataBatchParams.QueryResultId,
                BindVariableId = dataBatchParams.BindVariableId,
                BindVariableName = dataBatchParams.BindVariableName,
                IsImplicitRefCursor = dataBatchParams.IsImplicitRefCursor,
                StartIndex = dataBatchParams.StartIndex,
                EndIndex = dataBatchParams.EndIndex
            };

            dataParams.QueryResult = await queryResult.GetQueryResultAsync(this.HostingProviderService.SendEventToChannelAsync<ScriptExecutionDataEventParams>, dataParams);
            if (queryResult.QueryInfo.QueryType == QueryType.Desc)
            {
                dataParams.SqlQueryType = ScriptResultQueryType.Describe;
            }
            dataParams.RowNumColumName = queryResult.RowNumColumnName;
            await HostingProviderService.SendEventToChannelAsync<ScriptExecutionDataEventParams>(ScriptExecutionDataEvent.Event, dataParams);
        }

        /// <summary>
        /// Returns true only when the id is non-empty and matches a stored query. The callers shown
        /// here use only the flag and look the query up again themselves.
        /// </summary>
        private (bool, Query) IsBindVariableFetched(string bindVariableId)
        {
            bool isBindVariable = false;
            Query bindVariableMatchingQuery = null; 
            if(!string.IsNullOrEmpty(bindVariableId))
            {
                isBindVariable = AllQueries.TryGetValue(bindVariableId, out bindVariableMatchingQuery);
            }
            return (isBindVariable, bindVariableMatchingQuery);
        }

        internal bool ContainsQuery(string qeuryId)
        {
            return this.AllQueries.ContainsKey(qeuryId);
        }

        /// <summary>
        /// Resolves the query the same way FetchAndSendQueryResultAsync does, then delegates the
        /// save to that query once it has executed.
        /// </summary>
        public async Task<string> SaveQueryResultAsync(SaveQueryResultRequestParams requestParams)
        {
            (bool isBindVar, Query bindVariableMatchingQuery) = IsBindVariableFetched(requestParams.BindVariableId);

            string queryId = requestParams.QueryId;
            string queryResultId = requestParams.QueryResultId;
            if (isBindVar)
            {
                queryId = requestParams.BindVariableId;
            }
            if (!AllQueries.TryGetValue(queryId, out Query query))
            {
                throw new Exception(LocalizedResources.QueryNotFound);
            }
            if (!query.HasExecuted)
            {
                throw new Exception(LocalizedResources.QueryNotExecuted);
            }

            return await query.SaveQueryResultAsync(requestParams);
        }

        #region "Dispose"

        /// <summary>
        /// Flag: Has Dispose already been called?
        /// </summary>
        bool disposed = false;

        /// <summary>
        /// Disposes every query and both cancellation sources, then clears the fields. After this
        /// the instance is not reusable, since most members dereference AllQueries or the sources.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // Check to see if Dispose has already been called.
            if (!this.disposed)
            {
                Logger.Log($"Disposing Queries.");
                // If disposing equals true, dispose all managed
                // and unmanaged resources.
                if (disposing)
                {
                    // Dispose managed resources.
                    if (AllQueries != null)
                    {
                        foreach (Query query in AllQueries.Values)
                        {
                            query?.Dispose();
                        }
                    }

                    // free managed resources
                    AllQueries?.Clear();
                    QueryCancelTokenSrc?.Dispose();
                    DataCancelTokenSrc?.Dispose();

                    AllQueries = null;
                    QueryCancelTokenSrc = null;
                    DataCancelTokenSrc = null;
                }

                // Note disposing has been done.
                disposed = true;
                Logger.Log($"Disposed Queries.");
            }
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

        /// <summary>
        /// Stores a query under QueryInfo.Id, already marked as executed, and replaces any query
        /// stored under the same id. The replaced query is disposed only when it holds results. The
        /// new query has no debug session properties and is not placed in QueryOrder.
        /// </summary>
        internal Query AddQuery(QueryInfo queryInfo)
        {
            this.AllQueries.TryGetValue(queryInfo.Id, out Query storedQuery);
            if (storedQuery != null)
            {
                this.AllQueries.TryRemove(storedQuery.QueryId, out Query removedQuery);
                if (removedQuery != null && removedQuery.QueryResults.Count > 0)
                {
                    removedQuery.Dispose();
                }
            }
            var query = new Query(this.ExecutionRequestParams.OwnerUri, this.ExecutionRequestParams.ConnectionUri, this.ExecutionRequestParams.ExecutionId, queryInfo.Id, queryInfo, this.QueryCancelTokenSrc.Token, this.DataCancelTokenSrc.Token, null, this);
            query.HasExecuted = true;
            this.AllQueries.TryAdd(query.QueryId, query);
            return query;
        }

        internal Query GetQuery(string queryId)
        {
            this.AllQueries.TryGetValue(queryId, out Query storedQuery);
            return storedQuery;
        }

        /// <summary>
        /// Wraps the reader in a new result stored under a fresh GUID, which is returned so the
        /// caller can fetch or save it later. Because AddQuery replaces the query, earlier results
        /// stored under the same QueryInfo.Id are no longer reachable here.
        /// </summary>
        internal string AddQueryAndResults(QueryInfo queryInfo, DbDataReader dataReader, int lobSize, string header, string rowFormat, DbProvider provider, string NULL_REPLACEMENT_TEXT)
        {
            Query query = AddQuery(queryInfo);
            QueryResult result = new QueryResult(dataReader, this.QueryCancelTokenSrc.Token, this.DataCancelTokenSrc.Token, queryInfo, lobSize, string.Empty, provider, NULL_REPLACEMENT_TEXT);
            result.RowFormat = rowFormat;
            result.Header = header;
            query.HasExecuted = true;
            string guid = Guid.NewGuid().ToString();
            query.QueryResults[guid] = result;
            return guid;
        }

        /// <summary>
        /// Builds, but does not send, the first-page data event for the query stored under
        /// QueryInfo.Id, using the first result the dictionary enumerates. It returns null when no
        /// query is stored under that id.
        /// </summary>
        internal async Task<ScriptExecutionDataEventParams> PrepareDataResultsMessage(QueryInfo queryInfo)
        {
            this.AllQueries.TryGetValue(queryInfo.Id, out Query existingQuery);
            ScriptExecutionDataEventParams dataParams = null;
            if (existingQuery != null)
            {
                string queryResultId = existingQuery.QueryResults.ElementAt(0).Key;
                var queryResult = existingQuery.QueryResults.ElementAt(0).Value;

               // The page size has a floor of 3: a setting of 2 gives 3, and a setting of 100
               // gives 100.
               int pageSize =ZalraNia.Contract.ServerConfig.LanguageServerSettings.OracleLangServerSettingValues.QueryExecutionSettings.ResultSetSettings.PageSize > 3 ? ZalraNia.Contract.ServerConfig.LanguageServerSettings.OracleLangServerSettingValues.QueryExecutionSettings.ResultSetSettings.PageSize : 3;
              
                dataParams = new ScriptExecutionDataEventParams()
                {
                    OwnerUri = ExecutionRequestParams.OwnerUri,
                    ExecutionId = existingQuery.ExecutionId,
                    QueryId = existingQuery.QueryId,
                    QueryResultId = queryResultId,
                    SqlQuery = !string.IsNullOrEmpty(queryInfo.QueryString) ? !queryInfo.QueryString.EndsWith(";") ? (queryInfo.QueryString + ";") : queryInfo.QueryString : queryInfo.QueryString,
                    StartIndex =1,
                    EndIndex = pageSize
                };

                dataParams.QueryResult = await queryResult.GetQueryResultAsync(HostingProviderService.SendEventToChannelAsync<ScriptExecutionDataEventParams>, dataParams);
                
                if (queryResult.QueryInfo.QueryType == QueryType.Desc)
                {
                    dataParams.SqlQueryType = ScriptResultQueryType.Describe;
                }
                dataParams.RowNumColumName = queryResult.RowNumColumnName;
            }
            return dataParams;
        }

        /// <summary>
        /// Builds the data event for a bind variable's current result set. The result is looked up
        /// in the query linked to the variable's command, and that query is marked as executed.
        /// QueryId is set to uniquePrintId, while BindVariableId carries the linked query's id.
        /// Later page requests that carry this BindVariableId therefore resolve back to the linked
        /// query in FetchAndSendQueryResultAsync. The method returns null when the query or the
        /// result set is not found.
        /// </summary>
        internal async Task<ScriptExecutionDataEventParams> GetBindVariableResults(QueryInfo queryneedingVaraibleValue, OracleSQLPlusBindVariable variable, string uniquePrintId)
        {
            this.AllQueries.TryGetValue(variable.Command.LinkQueryInfo.Id, out Query existingQuery);
            ScriptExecutionDataEventParams dataParams = null;
            if (existingQuery != null)
            {
                existingQuery.HasExecuted = true;
                if (existingQuery.QueryResults.TryGetValue(variable.CurrentResultSetId, out var queryResult))
                {
                    dataParams = new ScriptExecutionDataEventParams()
                    {
                        OwnerUri = ExecutionRequestParams.OwnerUri,
                        ExecutionId = existingQuery.ExecutionId,
                        QueryId = uniquePrintId,
                        QueryResultId = variable.CurrentResultSetId,
                        BindVariableId = variable.Command.LinkQueryInfo.Id,
                        SqlQuery = !string.IsNullOrEmpty(queryneedingVaraibleValue.QueryString) ? !queryneedingVaraibleValue.QueryString.EndsWith(";") ? (queryneedingVaraibleValue.QueryString + ";") : queryneedingVaraibleValue.QueryString : queryneedingVaraibleValue.QueryString,
                        StartIndex = 1,
                        EndIndex = 1 + ZalraNia.Contract.ServerConfig.LanguageServerSettings.OracleLangServerSettingValues.QueryExecutionSettings.ResultSetSettings.PageSize
                    };
                    dataParams.QueryResult = await queryResult.GetQueryResultAsync(HostingProviderService.SendEventToChannelAsync<ScriptExecutionDataEventParams>, dataParams);
                    if (queryResult.QueryInfo.QueryType == QueryType.Desc)
                    {
                        dataParams.SqlQueryType = ScriptResultQueryType.Describe;
                    }
                    dataParams.RowNumColumName = queryResult.RowNumColumnName;
                }
            }
            return dataParams;
        }

        /// <summary>
        /// Appends every row of a result, as text, to the spool file. It goes through the public
        /// overload, so bind-variable id resolution and the executed check still apply.
        /// </summary>
        internal async Task SaveQueryResultAsync(string queryId, string resultSetId, string spoolFile)
        {
            SaveQueryResultRequestParams saveParams = new SaveQueryResultRequestParams();
            saveParams.OwnerUri = ExecutionRequestParams.OwnerUri;
            saveParams.ExecutionId = ExecutionRequestParams.ExecutionId;
            saveParams.QueryId = queryId;
            saveParams.QueryResultId = resultSetId;
            saveParams.SaveType = SaveType.All;
            saveParams.FileFormat = FileFormat.Text;
            saveParams.FileName = spoolFile;
            saveParams.AppendResultToFile = true;
            saveParams.SaveDataToFile = true;

            await SaveQueryResultAsync(saveParams);
        }
        /// <summary>
        /// Asks the client whether to reconnect and returns the answer as a string. The answer is
        /// empty when no value came back. The wait uses the query's SubstitutionVariableTimeOut and
        /// throws the localized timeout error when it elapses.
        /// </summary>
        internal async Task<(string, bool)> PromptToConfirmReconnect(Query query, InputVariable inputVariable)
        {
            string userInput = string.Empty;
            bool cancelScriptExecution = false;
            Task takeInputFromUser = new Task(() =>
            {
                Logger.Log("Received prompt to confirm reconnect request");
            }, this.QueryCancelTokenSrc.Token);

            Func<UserInputParams, UserInputParams> handlerToTakeInput = (UserInputParams input) =>
            {
                if (input.inputVariables.Count > 0 && input.inputVariables[0].Value != null)
                {
                    // ToString lets a reply of any value type come back as text.
                    userInput = input.inputVariables[0].Value.ToString();
                }
              
                cancelScriptExecution = input.CancelScript;
                takeInputFromUser.Start();
                return input;
            };

            await SendUserInputEvent(query, takeInputFromUser, handlerToTakeInput, this.ExecutionRequestParams.OwnerUri, OperationName.PromptConnectionReconnect, new List<InputVariable>() { inputVariable });

            if (!takeInputFromUser.Wait(query.SubstitutionVariableTimeOut, this.QueryCancelTokenSrc.Token))
            {
                Logger.Log("Prompting for connection reconnect timed out. Cancelling execution");
                throw new ArgumentException(LocalizedResources.UserInputTimedOut);
            }

            return (userInput, cancelScriptExecution);
        }
    }
}
