/*
 * Serves three data explorer requests against an Oracle connection: showing an object's rows,
 * fetching a code object's source with its created and modified dates, and saving edited source
 * back to the database and compiling it. Fetch and save share one shape: an entry method checks
 * its arguments and calls a Start method, which runs the Continue method on Task.Run through
 * DataExplorerRequestProcessor and tracks that task under the owner URI in
 * m_dataExplorerTasksInProgress until it ends. Each Continue method gets or opens the "Default"
 * connection, does its work, and on an exception asks Utils.IsConnectionLost. If the connection
 * counts as lost it throws DataExplorerException instead of sending a result. Database work in
 * fetch and save runs while holding ExplorerConnSemaphore, and save reads the shared WarningMessge
 * field after executing the source.
 */
using System;
using System.Data.Common;
using System.Threading.Tasks;
using ZalraNia.Contract;
using ZalraNia.Infrastructure;
using ZalraNia.Services.DataExplorer.Contracts;
using ZalraNia.Services.ConnectionManager;
using Oracle.Management.Omo;
using System.Collections.Generic;
using Oracle.Tools.Shared.Stackparser;
using ZalraNia.Services.ScriptExecutionService;
using ZalraNia.Services.ScriptExecutionService.Contracts;
using Oracle.Tools.Shared.DataModel;
using ZalraNia.Services.Workspace.Contracts;
using ZalraNia.Services.Workspace;
using ZalraNia.ManagedSqlPlus;
using ZalraNia.Services.LanguageService.Contracts;
using ZalraNia.Services.LanguageService;
using System.Linq;
using ZalraNia.Localization;
using ZalraNia.Utilities;
using System.Text;
using System.Collections.Concurrent;

namespace ZalraNia.Services.DataExplorer
{
    /// <summary>
    /// Data explorer service in the tools service
    /// </summary>
    internal partial class DataExplorerService : IHostedService, IOracleDbProviderNotify
    {
        /// <summary>
        /// Builds a SELECT * for the requested table or view and runs it through
        /// ScriptExecutionService, which delivers the rows. Afterwards it sends a
        /// ScriptExecutionFinishedEvent and an empty response. The connection is looked up by
        /// ConnectionUri here, while fetch and save look it up by OwnerUri.
        /// </summary>
        private async Task ShowObjectDataRequestProcessorContinue(IContext<DataExplorerFetchBasicObjectPropertiesResponse> context, DataExplorerBasicObjectPropertiesParams fetchParams)
        {
            Logger.Log("Show object data request processing continue - Start", "ShowObjectDataRequestProcessorContinue", null);

            DbConnection connection = null;
            DbProvider dbProvider = null;
            // Starts as true, so that a connection that could not be opened, or is not Open, ends
            // in the not-connected exception after the try block.
            var connectionLost = true;
            var executionCancelled = false;

            DataExplorerFetchBasicObjectPropertiesResponse response = new DataExplorerFetchBasicObjectPropertiesResponse();

            try
            {
                dbProvider = ConnectionServiceProvider.GetProvider(OracleDBProviderType.ODPNET);
                // Open failures are logged and swallowed here, leaving connection null. The method
                // then throws the not-connected exception directly and does not reach
                // Utils.IsConnectionLost.
                try
                {
                    var connectionService = LanguageServerHost.Instance.ServiceRegistry.GetService<ConnectionServiceProvider>();
                    connection = await connectionService.GetOrOpenConnectionAsync(fetchParams.ConnectionUri, "Default");
                }
                catch (Exception ex)
                {
                    Logger.Log("Show object data request processing continue - Get or open connection failed", "ShowObjectDataRequestProcessorContinue", null);
                    Logger.Log(ex, "ShowObjectDataRequestProcessorContinue", null);
                }

                if (connection != null && connection.State == System.Data.ConnectionState.Open)
                {
                    connectionLost = false;

                    var listOfQueries = new List<QueryInfo>();
                    var sb = new StringBuilder();
                    // Doubling embedded double quotes escapes them inside a quoted Oracle
                    // identifier, so my"tab becomes "my""tab". Because the name is quoted, it must
                    // match the stored case exactly. A null ObjectName yields an empty quoted
                    // identifier.
                    string objectName = fetchParams.ObjectName?.Replace("\"", "\"\"");
                    
                    if(string.IsNullOrEmpty(fetchParams.SchemaName))
                    {
                        sb.Append($"SELECT * from \"{objectName}\"");
                    }
                    else
                    {
                        // The schema is escaped in the same way and joined as "schema"."object".
                        sb.Append($"SELECT * from \"{fetchParams.SchemaName.Replace("\"", "\"\"")}\".\"{objectName}\"");
                    }
                    // Appending where query to return only the user defined max rows
                    // Note: Using +2 to the max rows because we want to remember so the select statement returns one more row in the result set and therefore the grid will show the see more link
                    if (ServerConfig.Instance.QueryExecutionSettings.ResultSetSettings.MaxRows > -1)
                    {
                        // With MaxRows 100 the clause is ROWNUM < 102, which returns at most rows
                        // 1 to 101. A MaxRows of 0 gives ROWNUM < 2, one row, and -1 adds no
                        // limit.
                        sb.Append($" WHERE ROWNUM < {ServerConfig.Instance.QueryExecutionSettings.ResultSetSettings.MaxRows + 2}");
                    }
                    
                    string query = sb.ToString();
                    listOfQueries.Add(new QueryInfo() { QueryType = QueryType.Select, QueryString = query });
                    
                    var scriptExecutionServiceInstance = LanguageServerHost.Instance.ServiceRegistry.GetService<ScriptExecutionService.ScriptExecutionService>();
                    var scriptExecutionParams = new ScriptExecutionRequestParams
                    {
                        OwnerUri = fetchParams.OwnerUri,
                        ExecutionId = fetchParams.ExecutionId,
                        ConnectionUri = fetchParams.ConnectionUri,
                        ShowDataFetchSize = fetchParams.ShowDataFetchSize
                    };

                    // Item1 of the returned tuple is read as the cancelled flag. It decides
                    // whether the finished event reports Cancelled or Success.
                    executionCancelled = (await scriptExecutionServiceInstance.ScriptExecutionRequestProcessorContinue(scriptExecutionParams, listOfQueries, null)).Item1;
                }
            }
            catch(Exception ex)
            {
                Logger.Log("Show object data request processing continue - Failed", "ShowObjectDataRequestProcessorContinue", null);
                Logger.Log(ex, "ShowObjectDataRequestProcessorContinue", null);
                // Only a lost connection leads to the throw below. Any other error is sent to the
                // client as an error message, and the method goes on to send the finished event
                // and the response.
                connectionLost = Utils.IsConnectionLost(connection, dbProvider, ex);
                if (!connectionLost)
                {
                    ScriptExecutionMessageEventParams eventParams = new ScriptExecutionMessageEventParams
                    {
                        OwnerUri = fetchParams.OwnerUri,
                        QueryId = string.Empty,
                        SqlQuery = string.Empty,
                        MessageType = ScriptExecutionMessageType.Error,
                        Message = ex.Message,
                        ExecutionId = fetchParams.ExecutionId,
                        MessageId = Guid.NewGuid().ToString()
                    };
                    await HostingProviderService.SendEventToChannelAsync(ScriptExecutionMessageEvent.Event, eventParams);
                }
            }
            #region publish event data explorer showdata finished event
            // Throwing here skips both the finished event and the response.
            if (connectionLost)
            {
                Logger.Log("Show object data request processing continue -Throw error not connected to database", "ShowObjectDataRequestProcessorContinue", null);
                throw new DataExplorerException(DataExplorerExceptionCodes.Error_NotConnectedToOracle, LocalizedResources.CouldnotFindConnection);
            }
            // MessageType depends only on executionCancelled, which stays false if an exception
            // was caught before or during execution.
            ScriptExecutionFinishedEventParams scriptStoppedEventParams = new ScriptExecutionFinishedEventParams
            {
                OwnerUri = fetchParams.OwnerUri,
                ExecutionId = fetchParams.ExecutionId,
                MessageType = executionCancelled ? MessageType.Cancelled : MessageType.Success,
                Message = executionCancelled ? LocalizedResources.ScriptExecutionCancelled : string.Empty,
                // the below should not matter for this event, we are sending them just as placeholders.
                DebugSessionId = null,
                DebugConnectionCreated = false
            };
            await HostingProviderService.SendEventToChannelAsync(ScriptExecutionFinishedEvent.Event, scriptStoppedEventParams);
            #endregion 
            // The response carries no data; the rows reach the client through the script execution
            // service.
            await context.SendResultAsync(response);
            Logger.Log("Show object data request processing continue - Done", "ShowObjectDataRequestProcessorContinue", null);
        }

        /// <summary>
        /// Argument checks that fail land in the catch and are sent back as an exception on the
        /// context. On success the work continues on a background task.
        /// </summary>
        private async Task<DataExplorerFetchSourceResponse> FetchSourceRequestProcessorAsync(IContext<DataExplorerFetchSourceResponse> context, DataExplorerFetchSourceRequestParams fetchParams)
        {
            Logger.Log("Fetch source request - Start", "FetchSourceRequestProcessorAsync", null);
            try
            {
                Validator.IsParamNotNull(nameof(fetchParams), fetchParams);

                Validator.IsParamNotNull(nameof(context), context);

                StartFetchSourceRequestProcessor(context, fetchParams);

                Logger.Log("Fetch source request - Done", "FetchSourceRequestProcessorAsync", null);
            }
            catch (Exception ex)
            {
                Logger.Log("Fetch source request - Failed", "FetchSourceRequestProcessorAsync", null);
                Logger.Log(ex, "FetchSourceRequestProcessorAsync", null);
                // Send error result
                await context.SendExceptionAsync(ex);
            }

            // no result needed here because sending the result has been done in the start method which is the new thread
            return null;
        }

        /// <summary>
        /// Wraps the fetch in DataExplorerRequestProcessor on a thread pool task. It registers a
        /// continuation that removes the task from m_dataExplorerTasksInProgress, then adds the
        /// task under OwnerUri. Both steps use tasksInProgressLockObj.
        /// </summary>
        private void StartFetchSourceRequestProcessor(IContext<DataExplorerFetchSourceResponse> context, DataExplorerFetchSourceRequestParams fetchParams)
        {
            var fetchSourceTask = Task.Run(() =>
            {
                DataExplorerRequestProcessor(async () =>
                {
                    await FetchSourceRequestProcessorContinue(context, fetchParams);
                }, fetchParams.OwnerUri, context);
            });
            fetchSourceTask.ContinueWithUpdatingTasksInProgress(Utils.RemoveFromTasksInProgress, m_dataExplorerTasksInProgress, fetchParams.OwnerUri, tasksInProgressLockObj, fetchSourceTask);
            Utils.AddToTasksInProgress(m_dataExplorerTasksInProgress, fetchParams.OwnerUri, fetchSourceTask, tasksInProgressLockObj);
        }

        /// <summary>
        /// Reads a code object's source text and its created and modified dates, and sends them in
        /// one response. Unlike the show-data path, errors from opening the connection are not
        /// caught separately; they reach the outer catch and go through Utils.IsConnectionLost.
        /// </summary>
        private async Task FetchSourceRequestProcessorContinue(IContext<DataExplorerFetchSourceResponse> context, DataExplorerFetchSourceRequestParams fetchParams)
        {
            DbConnection connection = null;
            DbProvider dbProvider = null;
            var connectionLost = true;

            // SourceText starts empty, so an error response still carries an empty string rather
            // than null.
            DataExplorerFetchSourceResponse response = new DataExplorerFetchSourceResponse() { SourceText = string.Empty };

            Logger.Log("Fetch source request processing continue - Start", "FetchSourceRequestProcessorContinue", null);
            try
            {
                dbProvider = ConnectionServiceProvider.GetProvider(OracleDBProviderType.ODPNET);

                ConnectionServiceProvider connectionService = LanguageServerHost.Instance.ServiceRegistry.GetService<ConnectionServiceProvider>();
                connection = await connectionService.GetOrOpenConnectionAsync(fetchParams.OwnerUri, "Default");

                if (connection != null && connection.State == System.Data.ConnectionState.Open)
                {
                    connectionLost = false;

                    string objectSourceText = string.Empty;
                    string strModifiedDate = string.Empty;
                    string strCreatedDate = string.Empty;

                    try
                    {
                        // The semaphore is held across the source read and the properties read. It
                        // is released in finally even when either read throws.
                        await ExplorerConnSemaphore.WaitAsync();
                        string currentUser = connectionService.GetCurrentUser(fetchParams.OwnerUri);
                        objectSourceText = CodeObjectUtilities.GetSourceFromDB(fetchParams.ObjectType, fetchParams.ObjectName, fetchParams.SchemaName, connection, dbProvider, currentUser, fetchParams.appendSchema);
                        // Get last modified and created dates here only, no need to fetch the whole set of basic object props
                        // as we dont need to compile source
                        DBObjectBasicProps basicProperties = DBObjectBasicProps.GetBasicPropertiesFromDB(fetchParams.ObjectType, fetchParams.ObjectName, fetchParams.SchemaName, connection, dbProvider);

                        // The dates are sent as DateTime.ToString text. The save path later parses
                        // this string back with DateTime.Parse and compares it with the stored
                        // value, so both must use the same format.
                        if (basicProperties.modifiedDateTime.HasValue)
                        {
                            strModifiedDate = basicProperties.modifiedDateTime.ToString();
                        }
                        
                        if (basicProperties.createdDateTime.HasValue)
                        {
                            strCreatedDate = basicProperties.createdDateTime.ToString();
                        }
                    }
                    finally
                    {
                        ExplorerConnSemaphore.Release();
                    }
                    // A null or empty source from the database is sent as an empty string.
                    response.SourceText = string.IsNullOrEmpty(objectSourceText) ? string.Empty : objectSourceText;
                    response.MessageType = DataExplorerFetchMessageType.Data;
                    response.ModifiedDateTime = strModifiedDate;
                    response.CreatedDateTime = strCreatedDate;
                }
            }
            catch (Exception ex)
            {
                Logger.Log("Fetch source request continue - Failed. Check if connection is lost", "FetchSourceRequestProcessorContinue", null);
                Logger.Log(ex, "FetchSourceRequestProcessorContinue", null);
                // The error response built here is sent only if the connection is still usable;
                // otherwise the method throws below.
                connectionLost = Utils.IsConnectionLost(connection, dbProvider, ex);
                response.MessageType = DataExplorerFetchMessageType.Error;
                response.Message = ex.Message;
            }

            if (connectionLost)
            {
                Logger.Log("Fetch source request processing continue - Throw not connected to database", "FetchSourceRequestProcessorContinue", null);
                throw new DataExplorerException(DataExplorerExceptionCodes.Error_NotConnectedToOracle, LocalizedResources.CouldnotFindConnection);
            }
            

            await context.SendResultAsync(response);
            Logger.Log("Fetch source request processing continue - Done", "FetchSourceRequestProcessorContinue", null);
        }

        /// <summary>
        /// Same shape as the fetch entry: argument failures are sent as an exception, and otherwise
        /// the save runs on a background task whose Continue method sends the result.
        /// </summary>
        private async Task<DataExplorerSaveToDatabaseResponse> SaveToDatabaseRequestProcessorAsync(IContext<DataExplorerSaveToDatabaseResponse> context, DataExplorerSaveToDatabaseRequestParams saveParams)
        {
            Logger.Log("Save to database request - Start", "SaveToDatabaseRequestProcessorAsync", null);
            try
            {
                Validator.IsParamNotNull(nameof(saveParams), saveParams);

                Validator.IsParamNotNull(nameof(context), context);

                StartSaveToDatabaseRequestProcessor(context, saveParams);

                Logger.Log("Save to database request - Done", "SaveToDatabaseRequestProcessorAsync", null);
            }
            catch (Exception ex)
            {
                Logger.Log("Save to database request - Failed", "SaveToDatabaseRequestProcessorAsync", null);
                Logger.Log(ex, "SaveToDatabaseRequestProcessorAsync", null);
                // Send error result
                await context.SendExceptionAsync(ex);
            }

            // no result needed here because sending the result has been done in the start method which is the new thread
            return null;
        }

        /// <summary>
        /// Tracks the save task per OwnerUri in the same way as the fetch task, with a removal
        /// continuation and then an add under tasksInProgressLockObj.
        /// </summary>
        private void StartSaveToDatabaseRequestProcessor(IContext<DataExplorerSaveToDatabaseResponse> context, DataExplorerSaveToDatabaseRequestParams saveParams)
        {
            var saveToDBTask = Task.Run(() =>
            {
                DataExplorerRequestProcessor(async () =>
                {
                    await SaveToDatabaseRequestProcessorContinue(context, saveParams);
                }, saveParams.OwnerUri, context);
            });
            saveToDBTask.ContinueWithUpdatingTasksInProgress(Utils.RemoveFromTasksInProgress, m_dataExplorerTasksInProgress, saveParams.OwnerUri, tasksInProgressLockObj, saveToDBTask);
            Utils.AddToTasksInProgress(m_dataExplorerTasksInProgress, saveParams.OwnerUri, saveToDBTask, tasksInProgressLockObj);
        }

        /// <summary>
        /// Saves the editor's text for a code object. It reads the file contents from the workspace
        /// and rejects text that creates several objects or a different object. It can also stop
        /// when the object is missing or changed in the database. Otherwise it executes the text,
        /// classifies warnings as compile warning or error, recompiles with the chosen flags,
        /// refreshes the dates, sends the response and publishes diagnostics.
        /// </summary>
        private async Task SaveToDatabaseRequestProcessorContinue(IContext<DataExplorerSaveToDatabaseResponse> context, DataExplorerSaveToDatabaseRequestParams saveParams)
        {
            DbConnection connection = null;
            DbProvider dbProvider = null;
            var connectionLost = true;
            List<Diagnostic> diagList = null;

            // The response defaults to Success, with the success message formatted using 0 and 0.
            // ModifiedDateTime echoes the client's value, so a rejected or failed save returns the
            // date the client sent.
            DataExplorerSaveToDatabaseResponse response = new DataExplorerSaveToDatabaseResponse() { MessageType = DataExplorerSaveToDatabaseMessageType.Success, Message = string.Format(LocalizedResources.SaveToDBSuccessMsg, 0, 0), ModifiedDateTime = saveParams.ModifiedDateTime };

            Logger.Log("Save to database request processing continue - Start", "SaveToDatabaseRequestProcessorContinue", null);
            try
            {
                dbProvider = ConnectionServiceProvider.GetProvider(OracleDBProviderType.ODPNET);

                ConnectionServiceProvider connectionService = LanguageServerHost.Instance.ServiceRegistry.GetService<ConnectionServiceProvider>();
                connection = await connectionService.GetOrOpenConnectionAsync(saveParams.OwnerUri, "Default");

                if (connection != null && connection.State == System.Data.ConnectionState.Open)
                {
                    connectionLost = false;

                    // Getting source text of the object
                    WorkspaceService WorkspaceServiceInstance = LanguageServerHost.Instance.ServiceRegistry.GetService<WorkspaceService>();
                    PLSQLScriptFile fileInformation = WorkspaceServiceInstance.Workspace.GetExistingFile(saveParams.FileUri);
                    // A file not open in the workspace gives empty source text, which then goes
                    // through the same checks.
                    String sourceText = fileInformation != null ? fileInformation.Contents : string.Empty;
                    string currentUser = connectionService.GetCurrentUser(saveParams.OwnerUri);
                    // The multiple-object check runs first and the same-object check second.
                    // Either failure returns an Error response without executing anything.
                    if(CreatingMultipleObjects(sourceText, saveParams.FileUri))
                    {
                        response.MessageType = DataExplorerSaveToDatabaseMessageType.Error;
                        response.Message = String.Format(LocalizedResources.CannotCreateOtherSchemaObjects + " " + LocalizedResources.RemoveAdditionalStmtAndRetry, saveParams.ObjectName);
                    }
                    else if(!CodeObjectUtilities.CreatingSameObject(sourceText, saveParams.ObjectType, saveParams.SchemaName, saveParams.ObjectName, currentUser))
                    {
                        response.MessageType = DataExplorerSaveToDatabaseMessageType.Error;
                        response.Message = String.Format(LocalizedResources.CannotCreateOtherSchemaObjects, saveParams.ObjectName);
                    }
                    else
                    {
                        // Add an info connection message handler to receive messages from the save process (eg: dbms_output messages)
                        dbProvider.SetDbProviderConnectionInfoMessageHandler(connection, this);

                        // Get basic props
                        DBObjectBasicProps basicProps = DBObjectBasicProps.GetBasicPropertiesFromDB(saveParams.ObjectType, saveParams.ObjectName, saveParams.SchemaName, connection, dbProvider);

                        // Check if the object is modified or deleted externally, if the force save is not enabled by user
                        if (saveParams.CheckObjectState)
                        {
                            // Parses the date string the client got from fetch. An empty or
                            // malformed string throws here, and the exception is handled by the
                            // outer catch.
                            DateTime localTimeModifiedDateTime = DateTime.Parse(saveParams.ModifiedDateTime);
                            // Both early exits send the response themselves and return, so
                            // diagnostics are not published for them.
                            if (!basicProps.ObjectExists) // object does not exist in database
                            {
                                response.MessageType = DataExplorerSaveToDatabaseMessageType.ObjectDoesNotExistInDatabase;
                                response.Message = string.Empty;
                                await context.SendResultAsync(response);
                                return;
                            }
                            else if (basicProps.modifiedDateTime != null && !DateTime.Equals(localTimeModifiedDateTime, basicProps.modifiedDateTime))// object exists but its modified in database
                            {
                                response.MessageType = DataExplorerSaveToDatabaseMessageType.WarningModifiedInDatabase;
                                response.Message = string.Empty;
                                await context.SendResultAsync(response);
                                return;
                            }
                        }

                        using (DbCommand command = connection.CreateCommand())
                        {
                            command.CommandType = System.Data.CommandType.Text;
                            command.CommandText = sourceText;

                            var connAdapter = new ConnectionAdapter(dbProvider);

                            // Cleared before execution so that only text set during this save
                            // counts as a warning.
                            WarningMessge = string.Empty;
                            try
                            {
                                // Executing the source text - Creating the object
                                await ExplorerConnSemaphore.WaitAsync();
                                // The semaphore taken above is held through execution, compilation
                                // and the date refresh, and is released in finally.
                                await connAdapter.ExecuteNonQueryAdapterAsync(command, QueryCancelTokenSrc.Token);

                                // Non-blank warning text marks the result as CompileWarning and
                                // fetches the error text and diagnostics. Any diagnostic with
                                // Error severity upgrades the result to CompileError, which then
                                // skips the compile step.
                                if(!string.IsNullOrWhiteSpace(WarningMessge))
                                {
                                    response.MessageType = DataExplorerSaveToDatabaseMessageType.CompileWarning;
                                    var typeErrorResult = Utils.FetchSourceTypeErrorText(connection, dbProvider, saveParams.ObjectName, saveParams.ObjectType, saveParams.SchemaName);
                                    response.Message = typeErrorResult.Item1;
                                    diagList = typeErrorResult.Item2; 
                                    foreach(Diagnostic diag in diagList)
                                    {
                                        if(diag.Severity == DiagnosticSeverity.Error)
                                        {
                                            response.MessageType = DataExplorerSaveToDatabaseMessageType.CompileError;
                                            break;
                                        }
                                    }
                                }
                            
                                // Compilation runs only when the source executed with Success or
                                // CompileWarning.
                                if (response.MessageType == DataExplorerSaveToDatabaseMessageType.Success || response.MessageType == DataExplorerSaveToDatabaseMessageType.CompileWarning)
                                {
                                    // Ignoring the compile flags for user if previusly abject was created with compiled flags. To avoid oracle errors 
                                    var useDebugCompileFlags = saveParams.CompileDebug || basicProps.compiledWithDebug;
                                    // Debug flags are chosen if the user asked for them or if the
                                    // object was last compiled with debug. For example,
                                    // CompileDebug false with compiledWithDebug true still selects
                                    // CompileDebugFlags.
                                    CompileFlags actualCompileFlags = useDebugCompileFlags ? saveParams.CompileDebugFlags : saveParams.CompileFlags;
                                    // The database version from the connection is passed so the
                                    // compile command can match the server.
                                    string compileSourceText = GetCompileCommand(useDebugCompileFlags, saveParams.ObjectType, actualCompileFlags, saveParams.SchemaName, saveParams.ObjectName, connection.DBVersion());

                                    // Executing compile command
                                    using (DbCommand compileCommand = connection.CreateCommand())
                                    {
                                        compileCommand.CommandType = System.Data.CommandType.Text;
                                        compileCommand.CommandText = compileSourceText;
                                        // Uses the same adapter and cancellation token as the
                                        // source execution.
                                        await connAdapter.ExecuteNonQueryAdapterAsync(compileCommand, QueryCancelTokenSrc.Token);
                                    }

                                }
                                // Get new modified date and created date
                                basicProps = DBObjectBasicProps.GetBasicPropertiesFromDB(saveParams.ObjectType, saveParams.ObjectName, saveParams.SchemaName, connection, dbProvider);

                                // Sends the post-save dates, so a later CheckObjectState compares
                                // against this save's modification time.
                                if (basicProps.modifiedDateTime.HasValue)
                                {
                                    // Formatted with ToString, the same as in fetch, so the client
                                    // can send it back for the next state check.
                                    response.ModifiedDateTime = basicProps.modifiedDateTime.ToString();
                                }

                                if (basicProps.createdDateTime.HasValue)
                                {
                                    response.CreatedDateTime = basicProps.createdDateTime.ToString();
                                }
                            }
                            finally
                            {
                                ExplorerConnSemaphore.Release();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log("Save to database request processing continue - Failed", "SaveToDatabaseRequestProcessorContinue", null);
                Logger.Log(ex, "SaveToDatabaseRequestProcessorContinue", null);
                // A non-connection error becomes an Error response carrying the exception message.
                connectionLost = Utils.IsConnectionLost(connection, dbProvider, ex);
                response.MessageType = DataExplorerSaveToDatabaseMessageType.Error;
                response.Message = ex.Message;
            }

            // When the connection counts as lost, the method throws instead of sending the
            // response and publishing diagnostics.
            if (connectionLost)
            {
                Logger.Log("Save to database request processing continue - Failed. Throw not connected to database", "SaveToDatabaseRequestProcessorContinue", null);
                throw new DataExplorerException(DataExplorerExceptionCodes.Error_NotConnectedToOracle, LocalizedResources.CouldnotFindConnection);
            }

            // Diagnostics are published after the response. diagList is set only when execution
            // produced warning text, and stays null otherwise.
            await context.SendResultAsync(response);
            LanguageServiceInstance.PublishDiagnostics(saveParams.FileUri, 
                                                       diagList);
        }
    }
}
