/*
 * Handles data explorer events and the get-objects request for the language server, and checks
 * whether a SQL*Plus script holds more than one command. The event and request handlers log, queue
 * the real work on a background task with Task.Run and return at once. The editor-opened work
 * records the editor in ExplorerEditors and publishes pending diagnostics from
 * ObjectDiagnosticsMap. Get-objects runs through DataExplorerRequestProcessor, which treats a
 * DataExplorerException as a lost connection and calls ReconnectAndProcessRequest to reopen the
 * connection and retry once. Results reach the client through context.SendResultAsync from the
 * background work, not through the handler's return value.
 */
using ZalraNia.Infrastructure;
using ZalraNia.ManagedSqlPlus;
using ZalraNia.Contract;
using ZalraNia.Services.ConnectionManager;
using ZalraNia.Services.ConnectionManager.Contracts;
using ZalraNia.Services.DataExplorer.Contracts;
using ZalraNia.Services.LanguageService;
using ZalraNia.Services.LanguageService.Contracts;
using ZalraNia.Services.ScriptExecutionService;
using ZalraNia.Utilities;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;
using ZalraNia.Services.ScriptExecutionService.Contracts;
using ZalraNia.Localization;
using Oracle.Management.Omo;
using Oracle.VsDevTools.ManagedSqlPlus;

namespace ZalraNia.Services.DataExplorer
{
    internal partial class DataExplorerService : IHostedService, IOracleDbProviderNotify
    {
        /// <summary>
        /// Returns true only when parsing yields more than one command: a text parsed into two
        /// commands gives true, while one command or a null list gives false. Any failure during
        /// session setup or parsing is logged and also ends in false.
        /// </summary>
        public bool CreatingMultipleObjects(string sourceText, string ownerUri)
        {
            bool bMultiScript = false;
            Infrastructure.Logger.Log("Creating multiple objects - Start");
            try
            {
                ScriptExecutionRequestParams sqlParams = new ScriptExecutionRequestParams
                {
                    OwnerUri = ownerUri
                };
                // The integrator supplies the session that the parser below is built on, so it
                // must be initialized before the parser is created.
                OracleSQLPlusIntegrator sqlPlusIntegrator = new OracleSQLPlusIntegrator(
                    HostingProviderService, sqlParams);

                DbProvider provider = ConnectionServiceProvider.GetProvider(OracleDBProviderType.Managed);
                // Only the managed provider and one boolean flag are passed; every other argument
                // is null.
                sqlPlusIntegrator.InitializeSQLPlusSession(null, provider, null, null,
                    null, null, null, true, null, null, null);

                // The parser is created in WorkingMode.Parse with the script text as its source,
                // and the same text is passed again to Parse.
                OracleSQLPlusIScriptParser scriptParser = new OracleSQLPlusScriptParser(sourceText, sqlPlusIntegrator.session, Oracle.VsDevTools.ManagedSqlPlus.WorkingMode.Parse, Oracle.VsDevTools.ManagedSqlPlus.ScriptSourceType.Text);

                List<OracleSQLPlusISQLCommand> commands = scriptParser.Parse(sourceText, Oracle.VsDevTools.ManagedSqlPlus.ScriptSourceType.Text);
                if (commands != null && commands.Count > 1)
                {
                    bMultiScript = true;
                }
                Infrastructure.Logger.Log("Creating multiple objects - Done");
            }
            catch (Exception ex)
            {
                Infrastructure.Logger.Log("Creating multiple objects - Failed");
                Infrastructure.Logger.Log(ex);
            }
            return bMultiScript;
        }

        #region Data Explorer Initialized

        /// <summary>
        /// The Done log only means the background work was queued; exceptions sent to the client
        /// here come from queuing, because faults of the background task go to
        /// ContinueWithOnFaulted instead.
        /// </summary>
        private async Task DataExplorerInitializedEventProcessorAsync(IContext context, DataExplorerInitializedEventParams eventParams)
        {
            Infrastructure.Logger.Log("Data explorer initialized event processing - Start");
            try
            {
                StartDataExplorerInitializedEventProcessor(eventParams);
                await Task.CompletedTask;
                Infrastructure.Logger.Log("Data explorer initialized event processing - Done");
            }
            catch (Exception ex)
            {
                Infrastructure.Logger.Log("Data explorer initialized event  processing - Failed");
                Infrastructure.Logger.Log(ex);
                await context.SendExceptionAsync(ex);
            }

        }

        private void StartDataExplorerInitializedEventProcessor(DataExplorerInitializedEventParams eventParams)
        {
            // Fire-and-forget: the task is discarded and is neither awaited nor tracked, so
            // nothing can cancel it later.
            _ = Task.Run(() =>
             {
                 DataExplorerInitializedEventProcessorContinue(eventParams);
             }).ContinueWithOnFaulted(null);
        }
        private void DataExplorerInitializedEventProcessorContinue(DataExplorerInitializedEventParams eventParams)
        {
        }

        #endregion

        #region Editor Opened

        /// <summary>
        /// Same pattern as the initialized handler: queue the work, log, and report only queuing
        /// errors to the client.
        /// </summary>
        private async Task DataExplorerEditorOpenedEventProcessorAsync(IContext context, DataExplorerEditorOpenedEventParams eventParams)
        {
            Infrastructure.Logger.Log("Data explorer editor opened event processing - Start");
            try
            {
                StartDataExplorerEditorOpenedEventProcessor(eventParams);
                await Task.CompletedTask;
                Infrastructure.Logger.Log("Data explorer editor opened event processing - Done");
            }
            catch (Exception ex)
            {
                Infrastructure.Logger.Log("Data explorer editor opened event processing - Failed");
                Infrastructure.Logger.Log(ex);
                await context.SendExceptionAsync(ex);
            }
        }

        private void StartDataExplorerEditorOpenedEventProcessor(DataExplorerEditorOpenedEventParams eventParams)
        {
            // Task.Run awaits the async lambda's task, so the faulted continuation sees failures
            // of the whole continue method, though that method already catches and logs its own
            // exceptions.
            _ = Task.Run(async () =>
             {
                 await DataExplorerEditorOpenedEventProcessorContinue(eventParams);
             }).ContinueWithOnFaulted(null);
        }

        /// <summary>
        /// A later open of the same file URI overwrites its owner URI in ExplorerEditors.
        /// IntelliSense is fetched before diagnostics are published, and any failure is only
        /// logged, never sent to the client.
        /// </summary>
        private async Task DataExplorerEditorOpenedEventProcessorContinue(DataExplorerEditorOpenedEventParams eventParams)
        {
            Infrastructure.Logger.Log("Data explorer editor opened event processing continue - Start");
            try
            {
                // Make a note of the data explorer tab
                ExplorerEditors[eventParams.FileUri] = eventParams.OwnerUri;

                // Fetch IntelliSense for the connection and publish the existing problems
                await LanguageServiceInstance.FetchIntelliSenseForConnection(eventParams.OwnerUri);
                // Stored diagnostics are published once and then removed, so opening the same file
                // again does not republish them.
                if (ObjectDiagnosticsMap.ContainsKey(eventParams.FileUri))
                {
                    LanguageServiceInstance.PublishDiagnostics(eventParams.FileUri, ObjectDiagnosticsMap[eventParams.FileUri]);
                    ObjectDiagnosticsMap.Remove(eventParams.FileUri);
                }
                Infrastructure.Logger.Log("Data explorer editor opened event processing continue - Done");
            }
            catch (Exception ex)
            {
                Infrastructure.Logger.Log("Data explorer editor opened event processing continue - Failed");
                Infrastructure.Logger.Log(ex);
            }
        }
        #endregion

        /// <summary>
        /// Stores the message as given, with no check for null or empty text.
        /// </summary>
        public void SetWarningMessage(string msg)
        {
            WarningMessge = msg;
        }

        /// <summary>
        /// Data Explorer Get Objects request processor
        /// </summary>
        /// <param name="context"></param>
        /// <param name="fetchParams"></param>
        /// <returns></returns>
        private async Task<DataExplorerGetObjectsResponse> GetObjectsRequestProcessorAsync(IContext<DataExplorerGetObjectsResponse> context, DataExplorerGetObjectsRequestParams fetchParams)
        {
            Infrastructure.Logger.Log("DataExplorer get objects request - Start");
            try
            {
                // Start general processing
                StartGetObjectsRequestProcessor(context, fetchParams);
                Infrastructure.Logger.Log("DataExplorer get objects request - Done");
            }
            catch (Exception ex)
            {
                Infrastructure.Logger.Log("DataExplorer get objects request - Failed");
                Infrastructure.Logger.Log(ex);
                await context.SendExceptionAsync(ex);
            }
            return null;
        }

        /// <summary>
        /// Start DataExplorer get objects request processor
        /// </summary>
        private void StartGetObjectsRequestProcessor(IContext<DataExplorerGetObjectsResponse> context,
            DataExplorerGetObjectsRequestParams fetchParams)
        {
            // DataExplorerRequestProcessor is async void, so this task finishes when that call
            // returns at its first pending await, not when the objects have been sent.
            Task t = Task.Run(() =>
            {
                DataExplorerRequestProcessor<DataExplorerGetObjectsResponse>(async () =>
                {
                    await StartGetObjectsRequestProcessorContinue(context, fetchParams);
                }, fetchParams.OwnerUri, context);
            });
            // Faults of t go to ContinueWithOnFaulted; the next call removes t from the
            // per-owner-URI list under tasksInProgressLockObj once it completes.
            t.ContinueWithOnFaulted(null);

            //Update tasks in progress
            Utilities.ExtensionMethodForTasks.ContinueWithUpdatingTasksInProgress(
                t, Utils.RemoveFromTasksInProgress, m_dataExplorerTasksInProgress, fetchParams.OwnerUri, tasksInProgressLockObj, t);

            //Add the task to the tasks in progress for this file for cancelling later
            Utils.AddToTasksInProgress(m_dataExplorerTasksInProgress, fetchParams.OwnerUri, t, tasksInProgressLockObj);
        }

        /// <summary>
        /// Lists the objects of the requested type and restrictions and sends them as explorer nodes
        /// </summary>
        private async Task StartGetObjectsRequestProcessorContinue(IContext<DataExplorerGetObjectsResponse> context,
            DataExplorerGetObjectsRequestParams fetchParams)
        {
            // The response is sent only when no DataExplorerException is thrown; a lost connection
            // is reported by throwing so that DataExplorerRequestProcessor can reconnect and
            // retry.
            Infrastructure.Logger.Log("DataExplorer get objects request processing continue - Start");
            DbConnection connection = null;
            DbProvider dbProvider = null;
            // Starts as true so that a null or non-open connection, which skips the block below,
            // ends in the not-connected exception.
            bool connectionLost = true;
            // An empty array is the default, so the client gets a non-null Objects list even when
            // the request fails.
            DataExplorerGetObjectsResponse response = new DataExplorerGetObjectsResponse() { Objects = new object[0] };
            try
            {
                // The ODP.NET provider is kept only so IsConnectionLost can classify an exception
                // if one is thrown.
                dbProvider = ConnectionServiceProvider.GetProvider(OracleDBProviderType.ODPNET);
                ConnectionServiceProvider connectionService = LanguageServerHost.Instance.ServiceRegistry.GetService<ConnectionServiceProvider>();
                connection = await connectionService.GetOrOpenConnectionAsync(fetchParams.OwnerUri, "Default");
                if (connection != null && connection.State == ConnectionState.Open)
                {
                    connectionLost = false;
                    Oracle.Tools.Shared.DataModel.QueryResult rows;
                    try
                    {
                        // The semaphore serializes GetObjects calls across requests; releasing in
                        // finally keeps a throwing GetObjects from blocking every later request.
                        await ExplorerConnSemaphore.WaitAsync();
                        // The second out value is discarded; only the rows are used.
                        connectionService.GetDataModelConnection(fetchParams.OwnerUri).GetObjects(fetchParams.Type, fetchParams.Restrictions, string.Empty, true, out rows, out int _);
                    }
                    finally
                    {
                        ExplorerConnSemaphore.Release();
                    }
                    List<object> objects = new List<object>();
                    // Rows that CreateChildObject turns into null are dropped, so five rows with
                    // one null result give four objects.
                    foreach (DataRowView row in rows)
                    {
                        object child = CreateChildObject(row, fetchParams.Type);
                        if (child != null)
                            objects.Add(child);
                    }
                    response.Objects = objects.ToArray();
                    response.MessageType = DataExplorerGetObjectsMessageType.Data;
                }
            }
            catch (Exception ex)
            {
                Infrastructure.Logger.Log("DataExplorer get objects request processing continue - Failed");
                Infrastructure.Logger.Log(ex);
                // Recomputed from the exception: if the connection is judged lost, the method
                // throws below; otherwise the error is sent to the client as a normal response
                // with MessageType Error.
                connectionLost = Utils.IsConnectionLost(connection, dbProvider, ex);
                response.MessageType = DataExplorerGetObjectsMessageType.Error;
                response.Message = ex.Message;
            }

            // Thrown before any result is sent, so a successful retry sends the only response for
            // this request.
            if (connectionLost)
            {
                throw new DataExplorerException(DataExplorerExceptionCodes.Error_NotConnectedToOracle, LocalizedResources.CouldnotFindConnection);
            }
            await context.SendResultAsync(response);
            Infrastructure.Logger.Log("DataExplorer get objects request processing continue - Done");
        }

        #region Common Request handler functions for DataExplorer

        /// <summary>
        /// Common code used to process request params from the client before performing dataexplorer functions
        /// </summary>
        public static async void DataExplorerRequestProcessor<T>(
            Func<Task> RequestProcessorFunction, string ownerUri, IContext<T> context)
        {
            // Being async void, this method cannot be awaited and its caller cannot observe when
            // it finishes. A DataExplorerException triggers exactly one reconnect attempt, while
            // any other exception is sent straight to the client with no retry.
            bool reconnectAndProcessAgain = false;
            Infrastructure.Logger.Log("Data explorer request processing - Start");
            try
            {
                // Process the request params
                await RequestProcessorFunction();
            }
            catch (DataExplorerException cmdException)
            {
                Infrastructure.Logger.Log("Data explorer request processing - Failed. Reconnect and process again");
                Infrastructure.Logger.Log(cmdException);

                // Connection Exceptions may be recovered by reconnecting. For this need to use Async, so moving it outside the catch block
                reconnectAndProcessAgain = true;
            }
            catch (Exception ex)
            {
                Infrastructure.Logger.Log("Data explorer request processing - Failed");
                Infrastructure.Logger.Log(ex);
                await context.SendExceptionAsync(ex);
            }

            if (reconnectAndProcessAgain)
            {
                try
                {
                    Infrastructure.Logger.Log("Reconnect and process request - Start");
                    // ReconnectAndProcessRequest is also async void, so this try only catches
                    // errors thrown before its first await, and the Done log below means it has
                    // started, not finished.
                    ReconnectAndProcessRequest(RequestProcessorFunction, ownerUri, context);
                    Infrastructure.Logger.Log("Reconnect and process request - Done");
                }
                catch (Exception ex)
                {
                    Infrastructure.Logger.Log("Reconnect and process request - Failed");
                    Infrastructure.Logger.Log(ex);
                }
            }
            Infrastructure.Logger.Log("Data explorer request processing - Done");
        }

        /// <summary>
        /// Attempt to reconnect to the current connection and retry the request
        /// </summary>
        public static async void ReconnectAndProcessRequest<T>(
            Func<Task> RequestProcessorFunction, string ownerUri, IContext<T> context)
        {
            //When not connected, we are still allowing command execution from Data explorer. Need not return session not found error for such requests. Trying to reconnect and processing the request
            Infrastructure.Logger.Log("Reconnecting and Processing Request - Start");
            // Stays false unless a connection is reopened. A false value at the end sends the
            // not-connected error and marks the owner URI as disconnected.
            bool connected = false;

            // Try to reconnect
            try
            {
                ConnectionServiceProvider service = LanguageServerHost.Instance.ServiceRegistry
                    .GetService<ConnectionServiceProvider>();
                // An owner URI already marked as disconnected is not reopened, so it goes straight
                // to the not-connected path.
                if (!service.IsDisconnected(ownerUri))
                {
                    DbConnection connObj = await service.GetOrOpenConnectionAsync(ownerUri, "Default");
                    if (connObj != null)
                    {
                        // An open connection is closed and reopened to force a fresh session. A
                        // failed close is logged and ignored, and Open is still tried.
                        if (connObj.State == ConnectionState.Open)
                        {
                            Infrastructure.Logger.Log("Connection state is Open. Trying to close connection before reconnecting.");
                            try
                            {
                                connObj.Close();
                                Infrastructure.Logger.Log("Connection closed.");
                            }
                            catch (Exception ex)
                            {
                                Infrastructure.Logger.Log("Error on closing Connection.");
                                Infrastructure.Logger.Log(ex);
                            }
                        }

                        // A synchronous Open; if it throws, connected stays false and the catch
                        // below only logs.
                        connObj.Open();
                        connected = true;
                        Infrastructure.Logger.Log("Reconnecting of Connection succeeded");
                    }
                }
            }
            catch (Exception ex)
            {
                Infrastructure.Logger.Log("Reconnecting of Connection failed");
                Infrastructure.Logger.Log(ex);
            }

            if (connected)
            {
                try
                {
                    Infrastructure.Logger.Log("Processing request - Start");
                    // The same function is run a single time; a second DataExplorerException does
                    // not loop but sets connected to false, which marks the connection as
                    // disconnected.
                    await RequestProcessorFunction();
                    Infrastructure.Logger.Log("Processing request - Done");
                }
                catch (DataExplorerException cmdException)
                {
                    Infrastructure.Logger.Log("Processing request - failed");
                    Infrastructure.Logger.Log(cmdException);
                    connected = false;
                }
                catch (Exception ex)
                {
                    Infrastructure.Logger.Log("Processing request - failed");
                    Infrastructure.Logger.Log(ex);
                    // Other failures are sent to the client, and the connection is not marked as
                    // disconnected.
                    await context.SendExceptionAsync(ex);
                }
            }

            if (!connected)
            {
                Infrastructure.Logger.Log("Reconnect failed, updating the connection as disconnected.");
                await context.SendExceptionAsync(new DataExplorerException(
                    DataExplorerExceptionCodes.Error_NotConnectedToOracle, LocalizedResources.CouldnotFindConnection));
                // OnDbDisconnect is called only after the client has been sent the not-connected
                // error.
                LanguageServerHost.Instance.ServiceRegistry.GetService<ConnectionServiceProvider>().OnDbDisconnect(ownerUri, false);
            }
            Infrastructure.Logger.Log("Reconnecting and Processing Request - Done");
        }
        #endregion
    }
}
