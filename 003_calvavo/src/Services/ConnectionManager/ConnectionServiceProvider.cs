using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using ZalraNia.Contract;
using ZalraNia.Infrastructure;
using ZalraNia.Localization;
using ZalraNia.Services.ConnectionManager.Contracts;
using ZalraNia.Services.Workspace;
using ZalraNia.Utilities;
using Oracle.Tools.Shared.DataModel;
using Oracle.Management.Omo;
using System.Reflection;
using System.Collections;

namespace ZalraNia.Services.ConnectionManager
{
    /// <summary>
    /// A Connection service which is responsible for maintaining the connection relevant requests.
    /// </summary>
    internal class ConnectionServiceProvider : IHostedService
    {
        /// <summary>
        /// A dictionary from ownerUri to DbConnection & ConnectionInfo
        /// </summary>
        private readonly ConcurrentDictionary<string, ConnectionInfo> mapOwnerToConnectionPerssitDetails = new ConcurrentDictionary<string, ConnectionInfo>();

        /// <summary>
        /// A dictionary from ownerUri to CancellationTokenSource
        /// </summary>
        private readonly ConcurrentDictionary<ConnectCancelTokenHashKey, CancellationTokenSource> pendingConnectionToCancellationTokenSourceMap = new ConcurrentDictionary<ConnectCancelTokenHashKey, CancellationTokenSource>();

        /// <summary>
        /// Object used for synchronizing adding and removing references in the connection service
        /// </summary>
        private readonly object lockForCancellationTokenSource = new object();

        public interface INameMetadata
        {
            string Name { get; }
        }

        /// <summary>
        /// Delegate definition for the connection complete event handler
        /// </summary>
        /// <param name="props">Connection properties such as server, user, credential etc.</param>
        /// <param name="uri">Email address style identifier for the connection, typically set to query URI</param>
        /// <param name="connectionUsageType">Value specifying the usage of the connection to the database, valid values are the ones in Oracle.Tools.Shared.Connection.OracleDBConnectionUsageType</param>
        /// <param name="connSource">Value indicating the source which could be editor or other</param>
        public delegate Task OnConnectHandler(ConnectionProperties connDetails, string uri, string connectionUsageType, ConnectionSource connSource);

        /// <summary>
        /// Delegate definition for the disconnect event handler
        /// </summary>
        /// <param name="connDetails"></param>
        /// <param name="uri"></param>
        /// <param name="connectionUsageType">Value specifying the usage of the connection to the database, valid values are the ones in Oracle.Tools.Shared.Connection.OracleDBConnectionUsageType</param>
        /// <param name="sqlplusDisconnect">Value indicating if the disconnect is triggered while starting sqlplus session</param>
        public delegate Task OnDisconnectHandler(ConnectionProperties connDetails, string uri, string connectionUsageType, bool sqlplusDisconnect);

        /// <summary>
        /// List of event handlers registered to process all the connected event it should be notified
        /// </summary>
        private readonly List<OnConnectHandler> connectionSuccessSubscribers = new List<OnConnectHandler>();

        /// <summary>
        /// List of subscribers who wish to perform any activity when a connection is being closed
        /// </summary>
        private readonly List<Func<ConnectionProperties, string, string, bool, Task<List<Task>>>> disconnectingSubscribers = new List<Func<ConnectionProperties, string, string, bool, Task<List<Task>>>>();

        /// <summary>
        /// Gets a set of connection services supported
        /// </summary>
        private ICommunicationManager HostingProviderService { get; set; }
        /// <summary>
        /// Full type name of the provider that is created by reflection from the assembly named
        /// below. Both names must match what that assembly exports.
        /// </summary>
        private const string OracleManagedCoreDataAccessDbProviderClassName = "Oracle.Tools.Shared.DbProviders.Contracts.OracleManagedCoreDataAccessDbProvider";

        /// <summary>
        /// Owner URI of the disconnect request now being processed, or null. OnDbDisconnect reads
        /// it to hide the message for a disconnect the client asked for. This single field is
        /// shared by all requests.
        /// </summary>
        private string m_currentDisconnectingDoc;

        /// <summary>
        /// In milliseconds. Disconnect waits up to 15 seconds for subscriber tasks and then closes
        /// the connections anyway.
        /// </summary>
        private const int DisconnectTimeout = 15000;

        private const string AssemblyName = "ObriVan.dll";

        /// <summary>
        /// Initializes the service instance with an OmniSharp host so that the 
        /// service can register message handlers and perform other start-up actions.
        /// </summary>
        /// <param name="hostingProvider">The OmniSharp host</param>
        public override void Initialize(ICommunicationManager hostingProvider)
        {
            HostingProviderService = hostingProvider;
            // The connect handler replies true as soon as the work is scheduled. The real outcome
            // arrives later as a ConnectionCompleteEvent.
            hostingProvider.AddRequestHandler<ConnectRequestParameters, bool>(ConnectionRequest.Request, ConnectRequestProcessorAsync, true);
            hostingProvider.AddRequestHandler<CancelConnectRequestParameters, bool>(CancelOnGoingConnectRequests.Request, CancelConnectRequestProcessorAsync, true);
            hostingProvider.AddRequestHandler<DisconnectRequestParameters, bool>(DisconnectConnectionRequest.Request, DisConnectRequestProcessorAsync, true);

            WorkspaceService workspaceService = Factory.GetServiceRegistry().GetService<WorkspaceService>();
            if (workspaceService != null)
            {
                // Without the workspace service, connection setting changes from the client are
                // never applied.
                workspaceService.RegisterConfigChangeCallback(new WorkspaceService.WorkSpaceConfigChangeCallbackDelegate(ConfigurationChangedNotificationProcessorAsync));
            }
            else
            {
                Logger.Warning("Could not find workspace service to register Config change callback");
            }

            hostingProvider.AddRequestHandler<GetDataSourcesRequestParameters, GetDataSourcesResponse>(GetDataSourcesRequest.Request, GetDataSourcesRequestProcessorAsync, true);

            hostingProvider.AddRequestHandler<GetSchemasRequestParameters, GetSchemasResponse>(GetSchemasRequest.Request, GetSchemasRequestProcessorAsync, true);
        }


        /// <summary>
        /// Parse the input connect request parameters and handle the connection request accordingly
        /// </summary>
        /// <param name="contextForRequest">The context for replying the request</param>
        /// <param name="connectReqParams">The connection request parameters to be parsed</param>
        /// <returns></returns>
        protected async Task<bool> ConnectRequestProcessorAsync(
            IContext<bool> contextForRequest,
            ConnectRequestParameters connectReqParams)
        {
            Logger.Log("Processing connect request");
            try
            {
                // reply with connection complete if the command is a connect type
                HandlerForConnectRequest(connectReqParams);
                // True only means the connect was started. Failures to open are reported through
                // the completion event.
                await contextForRequest.SendResultAsync(true);
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
                // False here means starting the work threw, not that the database refused the
                // logon.
                await contextForRequest.SendResultAsync(false);
            }
            Logger.Log("Connect request processed");
            return true;
        }


        /// <summary>
        /// Parse the input request parameters to handle the cancel connect request.
        /// </summary>
        /// <param name="contextForRequest">Context of the request represents response information structure.</param>
        /// <param name="reqParams">Request containing cancel connect request parameters.</param>
        /// <returns></returns>
        protected async Task<bool> CancelConnectRequestProcessorAsync(
            IContext<bool> contextForRequest,
            CancelConnectRequestParameters reqParams)
        {
            Logger.Log("Processing Cancel Connect Request");
            try
            {
                bool result = false;
                // An invalid request replies false and leaves every pending attempt untouched.
                if (CancelConnectRequestParametersExtension.Validate(reqParams))
                {
                    result = CancelConnectRequests(reqParams.Uri, reqParams.Type, reqParams.WindowUri);
                }
                await contextForRequest.SendResultAsync(result);
                Logger.Log("Cancel Connect Request Processed");

            }
            catch (Exception ex)
            {
                Logger.Log(ex);
                await contextForRequest.SendExceptionAsync(ex);
            }
            return true;
        }


        /// <summary>
        /// Parse the input request parameters to handle the disconnect connection request.
        /// </summary>
        /// <param name="contextForRequest">Context of the request represents response information structure.</param>
        /// <param name="reqParams">Request containing cancel connect request parameters.</param>
        /// <returns></returns>
        protected async Task<bool> DisConnectRequestProcessorAsync(
            IContext<bool> contextForRequest,
            DisconnectRequestParameters reqParams)
        {
            Logger.Log("Processing DisConnect Request");
            try
            {
                // Recorded before disconnecting so that OnDbDisconnect, while this request runs,
                // can tell this document is being closed on request.
                m_currentDisconnectingDoc = reqParams.uri;
                bool sucessful = Disconnect(reqParams);
                await contextForRequest.SendResultAsync(sucessful);
                Logger.Log("DisConnect Request Processed");
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
                await contextForRequest.SendExceptionAsync(ex);
            }
            finally
            {
                // Cleared whether or not the disconnect succeeded.
                m_currentDisconnectingDoc = null;
            }
            return true;
        }

        protected async Task<GetDataSourcesResponse> GetDataSourcesRequestProcessorAsync(IContext<GetDataSourcesResponse> contextForRequest, GetDataSourcesRequestParameters reqParams)
        {
            Logger.Log("Processing GetDataSources Request");
            try
            {
                List<string> dataSources = new List<string>();

                // Only the DotNetCore provider is ever loaded, so that provider reads the tnsnames
                // file.
                DbProvider provider = GetProvider(OracleDBProviderType.DotNetCore);

                string location = ServerConfig.Instance.Connection.ConfigFilesLocation;
                // A location in the request overrides the configured folder, for this call only.
                if (!string.IsNullOrEmpty(reqParams.Location))
                {
                    location = reqParams.Location;
                }

                // Only the keys of the map returned for that file are sent, as strings.
                dataSources = new List<string>(provider.GetDbProviderDataSources(Path.Join(location, "tnsnames.ora")).Keys.Cast<string>());
                GetDataSourcesResponse response = new GetDataSourcesResponse
                {
                    dataSources = dataSources,
                    ExecutionId = reqParams.ExecutionId,
                    OwnerUri = reqParams.OwnerUri,
                    WindowUri = reqParams.WindowUri
                };
                await contextForRequest.SendResultAsync(response);
                Logger.Log("GetDataSources Request Processed");
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
                await contextForRequest.SendExceptionAsync(ex);
            }
            // The response has already been sent through the context. This method itself returns
            // null.
            return null;
        }

        /// <summary>
        /// Validate input params of Connection Request
        /// </summary>
        /// <param name="connectionRequestParams">The connection request parameters to be validated</param>
        public ConnectionCompleteRequestParameters ValidateConnectParams(ConnectRequestParameters connectionRequestParams)
        {
            // With a null request, every null-conditional read below yields null, so only the
            // message is filled in.
            if (connectionRequestParams == null)
            {
                return new ConnectionCompleteRequestParameters()
                {
                    Uri = connectionRequestParams?.OwnerUri,
                    Type = connectionRequestParams?.Type,
                    Messages = LocalizedResources.ErrorConnectionServiceNullRequestParams,
                    windowUri = connectionRequestParams?.WindowUri
                };
            }
            string message;
            if (!ConnectRequestParametersExtension.Validate(connectionRequestParams, out message))
            {
                return new ConnectionCompleteRequestParameters()
                {
                    Uri = connectionRequestParams.OwnerUri,
                    Type = connectionRequestParams.Type,
                    Messages = message,
                    windowUri = connectionRequestParams.WindowUri
                };
            }
            // Null means the parameters passed validation. Callers treat any non-null result as
            // the error reply.
            return null;
        }

        private void HandlerForConnectRequest(ConnectRequestParameters connectParams)
        {
            // Connect and notify the caller back 
            Task.Run(async () => // Decouple 
            {
                // Runs detached from the request, which has already been answered, so every
                // outcome must be reported through the completion event.
                try
                {
                    ConnectionCompleteRequestParameters response = await ConnectToDatabaseAsync(connectParams);
                    await HostingProviderService.SendEventToChannelAsync<ConnectionCompleteRequestParameters>(ConnectionCompleteEvent.Event, response);
                }
                catch (Exception ex)
                {
                    // The error event's Messages field carries the full exception text, stack
                    // included.
                    Logger.Log(ex);
                    // Send a connection completed with error event
                    var response = new ConnectionCompleteRequestParameters
                    {
                        Uri = connectParams.OwnerUri,
                        Type = connectParams.Type,
                        Messages = ex.ToString(),
                        windowUri = connectParams.WindowUri
                    };
                    await HostingProviderService.SendEventToChannelAsync<ConnectionCompleteRequestParameters>(ConnectionCompleteEvent.Event, response);
                }
            })
            .ContinueWithOnFaulted(null);
        }

        #region ConnectionService methods

        /// <summary>
        /// tries to find a connection with the given owner/editor uri.
        /// </summary>
        /// <param name="ownerUri">An Id for a reference to a connection. I'd recommend using a URI of a file or other resource.</param>
        /// <param name="connectionInfo">The found connection information.</param>
        public bool TryFindConnection(string ownerUri, out OracleConnectionInfoStorage connectionInfo)
        {
            // Returns only the storage part of the cached entry. Callers that need the current
            // user or the cancel source must read the dictionary.
            var connectionFound = mapOwnerToConnectionPerssitDetails.TryGetValue(ownerUri, out ConnectionInfo connection);
            if (connectionFound)
            {
                connectionInfo = connection.ConnInfoStorage;
                return connectionFound;
            }
            connectionInfo = null;
            return connectionFound;
        }


        /// <summary>
        /// Opens a Database Connection based on the request
        /// </summary>
        /// <param name="connectParameters">Connection Request Parameters</param>
        /// <returns>ConnectionComplete object to be returned to requestor as part ack along with the appropriate ConnectionAttributes/AdditionalQualifiers </returns>
        private async Task<ConnectionCompleteRequestParameters> ConnectToDatabaseAsync(ConnectRequestParameters connectParameters)
        {
            Logger.Log("ConnectToDatabaseAsync - Creating database connection");

            bool hasConnection;

            // Validate the connect parameters
            var connectionMessage = ValidateConnectParams(connectParameters);
            if (connectionMessage != null)
            {
                return connectionMessage;
            }

            // Try to find a persisted connection for this document
            ConnectionInfo connInfo;
            // Looks up by owner URI only, so a request for any connection type on the same
            // document finds the same entry.
            hasConnection = mapOwnerToConnectionPerssitDetails.TryGetValue(connectParameters.OwnerUri, out connInfo);

            if (hasConnection) // Dispose all active connections
            {
                Logger.Log("Disconnecting existing connection");
                // Passing true disconnects every connection type for the document. An existing
                // document therefore always reconnects from no open sessions.
                DisconnectExistingConnection(connInfo.ConnInfoStorage, connectParameters, true);
                Logger.Log("Disconnected existing connection");
            }

            // Create new connection details or reuse the persisted ones
            OracleConnectionInfoStorage connDetails;
            // A Default connect rebuilds the storage from the new attributes. Other types reuse
            // the stored attributes, so they log on with the same details as the default.
            if ((!hasConnection) || (connectParameters.Type == ConnectionType.Default))
            {
                connDetails = new OracleConnectionInfoStorage(connectParameters.OwnerUri, connectParameters.WindowUri, connectParameters.ConnectionAttributes);
            }
            else
            {
                connDetails = connInfo.ConnInfoStorage;
            }

            // Try to open a connection with the given parameters
            ConnectionCompleteRequestParameters response = await OpenOracleDBConnectionAsync(connectParameters, connDetails);
            // Null from the open call means success; any other value is the error response and is
            // returned unchanged. On success, the cache entry is replaced for Default connects, or
            // created when the disconnect above left none. Otherwise the existing entry and its
            // current user are kept. The entry is cached before the current-user query runs, so if
            // that query throws, the new connection stays in the map.
            if (response == null)
            {
                // If this was the first connection for this URI, add the info to the connection maps
                if (connectParameters.Type == ConnectionType.Default || !mapOwnerToConnectionPerssitDetails.ContainsKey(connectParameters.OwnerUri))
                {
                    // intialize the connection info object to be persisted
                    connInfo = new ConnectionInfo()
                    {
                        ConnInfoStorage = connDetails,
                        CurrentUser = string.Empty,
                        CancelTokenSrc = new CancellationTokenSource()
                    };

                    //map the new connection info to owner Uri
                    mapOwnerToConnectionPerssitDetails[connectParameters.OwnerUri] = connInfo;

                    //fetch the current user
                    await FetchCurrentUser(connInfo);
                }
                // Built with the user just fetched, or with the user kept on the existing entry.
                ConnectionCompleteRequestParameters currConnParam = GetConnectionSucessResponse(connectParameters.Type, connDetails, connInfo.CurrentUser);

                // Subscribers are told after the response is built but before it is sent. Their
                // tasks are not awaited.
                NotifyOnConnection(connDetails, connectParameters.Type, connectParameters.ConnectionSource);
                response = currConnParam;
                // Marks the entry so that OnUpdateConnection does not notify again for the same
                // connection.
                connInfo.NotifiedSubscribers = true;
            }

            Logger.Log("ConnectToDatabaseAsync - Created new database connection");
            return response;
        }

        /// <summary>
        /// Disconnects the existing connection
        /// </summary>
        /// <param name="connPersistDetails">connection info</param>
        /// <param name="reqParams">connection request parameters which has the connection info</param>
        /// <param name="connParamsChanged">Boolean value indicating if there was change in any of the connection attributes</param>
        private void DisconnectExistingConnection(OracleConnectionInfoStorage connPersistDetails, ConnectRequestParameters reqParams, bool connParamsChanged = false)
        {
            var disconnectReq = new DisconnectRequestParameters
            {
                uri = reqParams.OwnerUri,
                Type = connParamsChanged ? ConnectionType.Default : reqParams.Type, // disconnect all the connections if there was change in connection parameters.
                WindowUri = reqParams.WindowUri
            };

            // When the parameters have not changed, nothing is disconnected unless a connection of
            // the requested type already exists.
            if (!connParamsChanged && !connPersistDetails.ConnectionExists(reqParams.Type))
                disconnectReq = null;

            if (disconnectReq != null)
                Disconnect(disconnectReq);
        }


        /// <summary>
        /// disconnects the connection and fires the connection disconnecting event
        /// </summary>
        /// <param name="disconnParams">disconnect connection parameters and connection info</param>
        public virtual bool Disconnect(DisconnectRequestParameters disconnParams)
        {
            Logger.Log("Disconnect - Start disconnecting connection");
            // Each early false return stops before any connection is closed. A failed cancel also
            // counts as a failed disconnect.
            if (!DisconnectRequestParametersExtension.Validate(disconnParams))
                return false;

            // Cancel all pending connection requests for this owner URI
            if (!CancelConnectRequests(disconnParams.uri, disconnParams.Type, disconnParams.WindowUri))
                return false;

            // Remove the connection info object for this owner URI
            if (!mapOwnerToConnectionPerssitDetails.TryGetValue(disconnParams.uri, out ConnectionInfo connInfo))
                return false;

            // Set before anything closes, so IsDisconnected reports true from here on. The steps
            // below stop any current-user query, close the sessions and drop them from the
            // storage. When subscriber tasks are pending, the drop happens before the sessions are
            // actually closed. The entry itself is removed only once no connection type is left.
            connInfo.Disconnected = true;

            // Get the connection info structure
            OracleConnectionInfoStorage details = connInfo.ConnInfoStorage;

            // Cancel the current user query (if any)
            CancelConnctedUserQuery(details);

            // Disconnect the connections
            CloseAllConnections(disconnParams.Type, details, false);

            // Remove the DB connections if DB disconnect for all valid connection types
            // or remove a particular connection if not the default connection
            if (disconnParams.Type == ConnectionType.Default) details.RemoveAllDBConnections();
            else details.RemoveDBConnection(disconnParams.Type);

            // Remove the persisted connection details object if it's no longer
            // connected and it's not shared with other editor resources
            if (details.CountDBConnections == 0)
                mapOwnerToConnectionPerssitDetails.TryRemove(disconnParams.uri, out _);

            Logger.Log("Disconnect - End disconnecting connection");

            return true;
        }



        /// <summary>
        /// Closes all connections if there are connections available for the give connection details
        /// </summary>
        /// <param name="type">Type specifies the type of the connection being disconnected</param>
        /// <param name="details">Connection info structure containing database connections initialzed so far.</param>
        /// <param name="sqlplusDisconnect">Value indicating if the disconnect is triggered while starting sqlplus session</param>
        private void CloseAllConnections(string type, OracleConnectionInfoStorage details, bool sqlplusDisconnect)
        {
            Logger.Log("CloseAllConnections - Start closing all connections");
            //determine the number of connections to be closed based on the type
            ICollection<DbConnection> connsToDisconnect = new List<DbConnection>();
            // Default means every connection of the document. Any other type means at most one
            // connection.
            if (type == ConnectionType.Default)
                connsToDisconnect = details.AllConnections;
            else
            {
                if (details.GetAConnectionBasedOnType(type, out DbConnection conn))
                    connsToDisconnect.Add(conn);
            }

            if (connsToDisconnect.Count > 0)
            {
                Logger.Log("There are connections to close");
                List<Task> pendingTasks = new List<Task>();
                List<Task> tasks = null;
                foreach (Func<ConnectionProperties, string, string, bool, Task<List<Task>>> connDisconnecting in disconnectingSubscribers)
                {
                    try
                    {
                        // Subscribers are called and waited on one after another. The tasks each
                        // one returns are gathered and awaited together below.
                        tasks = connDisconnecting(details.ConnectionProperties, details.OwnerUri, type, sqlplusDisconnect).Result;
                        if (tasks != null)
                        {
                            pendingTasks.AddRange(tasks);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Adding logs since, we have seen a null reference exception in the connection disposing event
                        // Since these are connection disposing handlers it will be called on connection disconnect/cancel requests, 
                        // we need to ensure that the connection closes in those cases. Hence, local try catch to safegaurd connection disconnect
                        Logger.Log("Error on notifying connection disconnecting.");
                        Logger.Log(ex);
                    }
                }

                if (pendingTasks.Count > 0)
                {
                    Logger.Log("There are pending tasks to wait for before closing connections");
                    // Run the task in a different thread to avoid thread pool deadlock
                    Task.Run(async () =>
                    {
                        Logger.Log("Start waiting for pending tasks before closing connections");
                        // Goes on once every subscriber task has finished, faulted or not, or
                        // after 15 seconds, whichever comes first. The wait never throws because
                        // the result of WhenAny is not inspected.
                        await Task.WhenAny(Task.WhenAll(pendingTasks), Task.Delay(DisconnectTimeout));
                        Logger.Log("Pending tasks are completed or timed out. Proceeding with closing connections");
                        // This close runs detached. The outer method has already returned by the
                        // time it happens.
                        CloseAllConnections(connsToDisconnect);
                        Logger.Log("Closed all connections after waiting for pending tasks to complete");
                    });
                }
                else
                {
                    Logger.Log("There are no pending tasks. Proceeding with closing connections.");
                    CloseAllConnections(connsToDisconnect);
                    Logger.Log("There are no pending tasks. Closed all connections");
                }
            }
            Logger.Log("CloseAllConnections - End closing all connections");
        }

        /// <summary>
        /// Closes all connections
        /// </summary>
        /// <param name="connsToDisconnect">Connections to be closed</param>
        private void CloseAllConnections(ICollection<DbConnection> connsToDisconnect)
        {
            // A failing Close is logged and the loop continues, so one broken session does not
            // keep the others open.
            foreach (DbConnection conn in connsToDisconnect)
            {
                try
                {
                    conn.Close();
                }
                catch
                {
                    Logger.Log("Error on closing connection.");
                }
            }
        }

        /// <summary>
        /// Cancel all the ongoing connection requests.
        /// </summary>
        /// <param name="ownerUri">Owner Uri for which connection is to be cancelled.</param>
        /// <param name="connectionType">type of the on-going connection</param>
        /// <returns></returns>
        public bool CancelConnectRequests(string ownerUri, string connectionType, string windowUri)
        {
            bool result = true;
            // The same lock guards registration in GetNewDatabaseConnection, so a cancel cannot
            // fall between registering and replacing a token source.
            lock (this.lockForCancellationTokenSource)
            {
                // Default cancels every pending attempt for this URI, across all types. Any other
                // type cancels only its own attempt.
                if (connectionType == ConnectionType.Default)
                {
                    foreach (var keyValuePair in pendingConnectionToCancellationTokenSourceMap)
                    {
                        if (ownerUri.Equals(keyValuePair.Key.Uri))  // Only fetch the keys for matching uri.
                            if (!CancelConnectRequest(keyValuePair.Key.Uri, keyValuePair.Key.Type))
                            {
                                result = false;
                            }
                    }
                }
                else
                {
                    result = CancelConnectRequest(ownerUri, connectionType);
                }
            }
            // True when nothing was pending. False only when some Cancel call threw.
            return result;
        }


        /// <summary>
        /// Cancel all on-going connection request for the provided owner uri and connection type.
        /// </summary>
        /// <param name="ownerUri">Owner Uri for which connection is to be cancelled.</param>
        /// <param name="connectionType">type of the on-going connection</param>
        private bool CancelConnectRequest(string ownerUri, string connectionType)
        {
            bool result = true;
            var cancelKeyToSearch = new ConnectCancelTokenHashKey
            {
                Uri = ownerUri,
                Type = connectionType
            };
            // Having no pending attempt for this key is not an error.
            if (pendingConnectionToCancellationTokenSourceMap.TryGetValue(cancelKeyToSearch, out CancellationTokenSource cancellationTokenSourceToCancel))
            {
                try
                {
                    cancellationTokenSourceToCancel.Cancel();
                }
                catch (Exception ex)
                {
                    Logger.Log(ex);
                    result = false;
                }
            }
            return result;
        }


        /// <summary>
        /// Opens a new database connection
        /// </summary>
        /// <param name="connDetails">Connection Details</param>
        private async Task<ConnectionCompleteRequestParameters> OpenOracleDBConnectionAsync(ConnectRequestParameters connParam, OracleConnectionInfoStorage connDetails)
        {
            DbConnection conn = null;
            var response = new ConnectionCompleteRequestParameters
            {
                Uri = connDetails.OwnerUri,
                Type = connParam.Type,
                windowUri = connParam.WindowUri,
            }; // initialize it with default values, any failures updated in catch blocks  
            // Saved and restored here as well, so the stored properties end up as they were
            // however the open exits.
            var currentPooling = connDetails.ConnectionProperties.Pooling;
            var metadataPooling = connDetails.ConnectionProperties.MetadataPooling;
            try
            {
                // Create a new connection and change the pooling parameters if needed
                conn = await GetNewDatabaseConnection(connDetails, true, connParam.Type);

                // Stored under the requested type, which is what later lookups by type return.
                connDetails.AddDBConnection(connParam.Type, conn);
                return null; // no errors to be reported
            }
            catch (DbException dbException)
            {
                Logger.Log(dbException);
                // ErrorNumber carries the provider error code, so the client can show it with the
                // message.
                response.ErrorNumber = dbException.ErrorCode;
                response.ErrorMessage = dbException.Message;
                response.Messages = dbException.ToString();
                return response; // return with errors if we got a db exception
            }
            catch (OperationCanceledException cancelException)
            {
                // Raised by GetNewDatabaseConnection when a cancel or a newer attempt for the same
                // key arrived while this one was opening.
                Logger.Log(cancelException);
                response.Messages = LocalizedResources.ErrorConnectionServiceCancelledConnection;
                return response; // return with errors if we got a cancel request
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
                response.ErrorMessage = ex.Message;
                response.Messages = ex.ToString();
                return response; // return with errors if we got a db exception
            }
            finally // Restore the pooling parameter values since these may have been ovewritten
            {
                if (connDetails != null && connDetails.ConnectionProperties != null)
                {
                    connDetails.ConnectionProperties.Pooling = currentPooling;
                    connDetails.ConnectionProperties.MetadataPooling = metadataPooling;
                }
            }
        }

        /// <summary>
        /// Creates a connection based on the information stored in the connection details 
        /// </summary>
        /// <param name="connDetails">Connection Details</param>
        /// <returns></returns>
        private static DbConnection CreateConnection(OracleConnectionInfoStorage connDetails)
        {
            DbConnection conn = null;
            string connString = connDetails.BuildConnectionString(connDetails.ConnectionProperties);
            DbProvider provider = GetProvider(OracleDBProviderType.DotNetCore);
            // With a full connection string, the string carries the credentials. Otherwise the
            // stored credential is passed separately.
            if (connDetails.UseConnectionString)
            {
                conn = provider.CreateDbProviderConnection(connString, connDetails.ConnectionProperties.TnsAdmin, connDetails.ConnectionProperties.WalletLocation);
            }
            else
            {
                conn = provider.CreateDbProviderConnection(connString, connDetails.DBCredential, connDetails.ConnectionProperties.TnsAdmin, connDetails.ConnectionProperties.WalletLocation);
            }
            return conn;
        }

        /// <summary>
        /// Generates the Connect request response based on the connection type 
        /// </summary>
        /// <param name="connectionType">Connection Type</param>
        /// <param name="connDetails">Connection Info structure containing the connection session identifier and other connection details</param>
        /// <returns></returns>
        private ConnectionCompleteRequestParameters GetConnectionSucessResponse(string connectionType, OracleConnectionInfoStorage connDetails, string currSchema)
        {
            var response = new ConnectionCompleteRequestParameters
            {
                Uri = connDetails.OwnerUri,
                Type = connectionType,
                ConnectionId = connDetails.ConnectionId.ToString(),
                windowUri = connDetails.WindowUri,
                currentSchema = currSchema
            };///initialize it with default success parameters

            // A failure here does not turn success into failure. Its text is added to an otherwise
            // successful response.
            try
            {
                // Try to fetch the server information based on the connection
                connDetails.GetAConnectionBasedOnType(connectionType, out DbConnection conn);
                if (conn != null)
                    response.connectionString = conn.ConnectionString;

                var userId = connDetails.ConnectionProperties.UserID;
                // Falls back to the USER ID key of the connection string when the properties hold
                // no user, as happens when the client supplied a raw connection string.
                if (string.IsNullOrEmpty(userId))
                {
                    DbProvider provider = GetProvider(OracleDBProviderType.DotNetCore);
                    DbConnectionStringBuilder conStrBuilder = provider.CreateDbProviderConnectionStringBuilder(connDetails.ConnectionProperties.ConnectionString);
                    if (conStrBuilder.TryGetValue("USER ID", out object idValue))
                    {
                        userId = (string)idValue;
                    }
                }

                var summary = new ConnectionBriefInfo { DataSource = conn.DataSource };
                summary.UserID = userId;
                response.ConnectionSummary = summary;
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
                response.Messages = ex.ToString();
            }
            return response;
        }

        /// <summary>
        /// Notifies all on connection handlers
        /// </summary>
        /// <param name="connDetails">Connection Details</param>
        /// <param name="connType">Connection Type</param>
        /// <param name="connSource">Connection Source</param>
        private void NotifyOnConnection(OracleConnectionInfoStorage connDetails, string connType, ConnectionSource connSource)
        {
            // Handlers are called one by one and their tasks are dropped, so subscriber failures
            // are not seen here.
            foreach (OnConnectHandler activity in connectionSuccessSubscribers)
            {
                activity(connDetails.ConnectionProperties, connDetails.OwnerUri, connType, connSource);
            }
        }

        /// <summary>
        /// wires up connection complete event subscriber
        /// </summary>
        /// <param name="activity">Subscriber to be called on connect</param>
        /// <returns></returns>
        public void RegisterOnConnectionTask(OnConnectHandler activity)
        {
            connectionSuccessSubscribers.Add(activity);
        }

        /// <summary>
        /// registers a given method to be executed when the connection is about to close.
        /// </summary>
        /// <param name="activity">The subscriber method</param>
        public void RegisterOnDisconnectingTask(Func<ConnectionProperties, string, string, bool, Task<List<Task>>> activity)
        {
            disconnectingSubscribers.Add(activity);
        }

        /// <summary>
        /// Static, so the provider loaded by reflection is shared by all instances.
        /// </summary>
        private static ConcurrentDictionary<OracleDBProviderType, DbProvider> _providers = new ConcurrentDictionary<OracleDBProviderType, DbProvider>();

        public static DbProvider GetProvider(OracleDBProviderType providerType)
        {
            // The first request for any provider loads the assembly from the folder of the
            // executing assembly.
            if (_providers.Count <= 0)
            {
                try
                {
                    object dpInstance = Activator.CreateInstance(Assembly.LoadFrom(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), AssemblyName)).GetType(OracleManagedCoreDataAccessDbProviderClassName));
                    var dp = dpInstance as DbProvider;
                    // An instance that is not a DbProvider is dropped, and the map stays empty.
                    if (dp != null)
                        _providers.TryAdd(OracleDBProviderType.DotNetCore, dp);
                }
                catch (Exception ex)
                {
                    Logger.Log(ex);
                }
            }
            // Only DotNetCore is ever added, so every type, ODPNET included, resolves to that
            // instance. If loading failed, the indexer throws KeyNotFoundException.
            return _providers.TryGetValue(providerType, out DbProvider provider) ? provider : _providers[OracleDBProviderType.DotNetCore];
        }

        /// <summary>
        /// Opens a new database connection
        /// </summary>
        /// <param name="connDetails">Connection Details</param>
        /// <param name="alterSession">Value indicating if alter session is required to be executed</param>
        /// <param name="connectionType">Type of the connection being opened</param>
        internal async Task<DbConnection> GetNewDatabaseConnection(OracleConnectionInfoStorage connDetails, bool alterSession, string connectionType)
        {
            CancellationTokenSource cts = null;
            // One pending attempt is tracked per owner URI and connection type.
            ConnectCancelTokenHashKey tokensKey = new ConnectCancelTokenHashKey { Uri = connDetails.OwnerUri, Type = connectionType };
            try
            {
                cts = new CancellationTokenSource();
                lock (lockForCancellationTokenSource)
                {
                    // A newer attempt for the same key cancels the older one. The older attempt
                    // notices only after its open returns.
                    if (pendingConnectionToCancellationTokenSourceMap.TryGetValue(tokensKey, out CancellationTokenSource value))
                    {
                        value.Cancel();
                    }
                    pendingConnectionToCancellationTokenSourceMap[tokensKey] = cts;
                }
                // The token is not passed to the open, so a cancel cannot interrupt it. The token
                // is checked once the call returns.
                var newConn = await GetNewDatabaseConnectionExt(connDetails, alterSession);
                if (cts.IsCancellationRequested && newConn != null)
                {
                    // Connection cancellation after connection creation needs to closed and object disposed
                    if (newConn.State == ConnectionState.Open)
                    {
                        newConn.Close();
                    }
                    newConn.Dispose();
                    // OpenOracleDBConnectionAsync turns this exception into the
                    // cancelled-connection message.
                    throw new OperationCanceledException(LocalizedResources.ErrorConnectionServiceCancelledConnection, cts.Token);
                }
                return newConn;
            }
            finally
            {
                lock (lockForCancellationTokenSource)
                {
                    // Removes the entry only if it still holds this attempt's source. A newer
                    // attempt may have replaced it and must stay cancellable.
                    if (pendingConnectionToCancellationTokenSourceMap.TryGetValue(tokensKey, out CancellationTokenSource pendingConnection)
                        && pendingConnection == cts)
                    {
                        pendingConnectionToCancellationTokenSourceMap.TryRemove(tokensKey, out pendingConnection);
                    }
                    // By now the source is out of the map, so no cancel request can reach it after
                    // disposal.
                    cts?.Dispose();
                }
            }
        }

        private async Task<DbConnection> GetNewDatabaseConnectionExt(OracleConnectionInfoStorage connDetails, bool alterSession)
        {
            Logger.Log("GetNewDatabaseConnectionExt- Start.");
            var connProperties = connDetails.ConnectionProperties;
            var currentPooling = connProperties.Pooling;
            var metadataPooling = connProperties.MetadataPooling;
            var currentPersistSecurityInfo = connProperties.PersistSecurityInfo;
            var currentConnectionTimeout = connProperties.ConnectionTimeout;
            try
            {
                Logger.Log("Setting Pooling and Metadata Pooling to false for the connection.");
                // PersistSecurityInfo true keeps the security details in the ConnectionString that
                // is read back after open.
                connProperties.PersistSecurityInfo = true;
                // With pooling off, each open gets its own session and Close ends it, so the ALTER
                // SESSION below stays with this connection only.
                connProperties.Pooling = false;
                connProperties.MetadataPooling = false;
                // A null or non-positive timeout becomes 30 seconds, for this open only.
                if (currentConnectionTimeout == null || currentConnectionTimeout.Value <= 0)
                {
                    connProperties.ConnectionTimeout = 30;
                }
                Logger.Log("Creating the connection.");
                var conn = CreateConnection(connDetails);
                Logger.Log("Connection created.");
                conn.Open();
                Logger.Log("Connection opened.");
                if (alterSession && !String.IsNullOrWhiteSpace(connProperties.CurrentSchema))
                {
                    Logger.Log("Executing alter session to set current schema.");
                    ConnectionAdapter adapter = new ConnectionAdapter(GetProvider(OracleDBProviderType.DotNetCore));
                    DbCommand cmd = conn.CreateCommand();
                    // The schema is quoted unless it already is, so the name is used exactly as
                    // given.
                    cmd.CommandText = "ALTER SESSION SET CURRENT_SCHEMA = " + Utils.AddQuotesIfNotQuoted(connProperties.CurrentSchema);
                    adapter.ExecuteNonQueryAdapter(cmd);
                }
                return conn;
            }
            finally
            {
                // Restored whatever happens, so the stored properties, and any connection strings
                // built from them later, keep the caller's values.
                connProperties.Pooling = currentPooling; // reset pooling to current value
                connProperties.MetadataPooling = metadataPooling;
                connProperties.PersistSecurityInfo = currentPersistSecurityInfo;
                connProperties.ConnectionTimeout = currentConnectionTimeout;
                await Task.CompletedTask;
                Logger.Log("GetNewDatabaseConnectionExt- End.");
            }
        }



        /// <summary>
        /// This method returns a connection based on the connection type
        /// </summary>
        /// <param name="ownerUri">Owner uri assigned after conection is established</param>
        /// <param name="connectionType">Type of the connection to be retrieved</param>
        /// <returns>DbConnection that is open and ready to use</returns>
        public virtual async Task<DbConnection> GetOrOpenConnectionAsync(string ownerUri, string connectionType)
        {
            // Validate parameters
            Validator.IsParamNotNull("ownerUri", ownerUri);
            Validator.IsParamNotNull("connectionType", connectionType);

            // Resolve the connection which must exist
            OracleConnectionInfoStorage connDetails;
            // Both an entry for the URI and its default connection must already exist. This method
            // never creates the default connection.
            if (!TryFindConnection(ownerUri, out connDetails))
            {
                throw new InvalidOperationException("SpecifiedUri '" + ownerUri + "' does not have existing connection");
            }

            // Resolve the default connection which must exist
            DbConnection defaultConn;
            if (!connDetails.GetAConnectionBasedOnType(ConnectionType.Default, out defaultConn))
            {
                throw new ArgumentException("Specified URI '" + ownerUri + "' does not have a default connection");
            }

            // If the caller request the default connection for the URI, resolve it and return.
            // otherwise, continue and resolve the requested type
            DbConnection connection;
            // Non-default types are opened lazily with the default's stored properties, then moved
            // to the default's container and edition.
            if (ConnectionType.Default != connectionType)
            {
                // Create a new connection for the requested type if there is none yet
                if (!connDetails.GetAConnectionBasedOnType(connectionType, out connection))
                {
                    connection = await GetNewDatabaseConnection(connDetails, true, connectionType);
                    if (connection == null)
                    {
                        throw new Exception("Failed to connect to the database");
                    }
                    // Add the connection to the persisted object
                    connDetails.AddDBConnection(connectionType, connection);
                }

                // Check if Container or Edition are different and update the connection if necessary
                DbProvider provider = GetProvider(OracleDBProviderType.DotNetCore);
                // The container is compared only when the default has a container name. An empty
                // name skips the check.
                var checkValue = provider.GetPDBName(defaultConn);
                if (!String.IsNullOrEmpty(checkValue))
                {
                    var connValue = provider.GetPDBName(connection);
                    if (!checkValue.Equals(connValue, StringComparison.Ordinal))
                    {
                        try
                        {
                            Logger.Log("Container has changed, altering container for the connection.");
                            ConnectionAdapter adapter = new ConnectionAdapter(provider);
                            DbCommand cmd = connection.CreateCommand();
                            // An ALTER failure is only logged, and the connection is still
                            // returned in its current container.
                            cmd.CommandText = string.Format("ALTER SESSION SET CONTAINER = {0}", Utils.AddQuotesIfNotQuoted(checkValue));
                            adapter.ExecuteNonQueryAdapter(cmd);
                            Logger.Log("Container successfully altered for the connection.");
                        }
                        catch (Exception ex1)
                        {
                            Logger.Log("Error on altering Container.");
                            Logger.Log(ex1);
                        }

                    }
                }
                // The edition check follows the same rules as the container check.
                checkValue = provider.GetDatabaseEditionName(defaultConn);
                if (!String.IsNullOrEmpty(checkValue))
                {
                    var connValue = provider.GetDatabaseEditionName(connection);
                    if (!checkValue.Equals(connValue, StringComparison.Ordinal))
                    {
                        try
                        {
                            Logger.Log("Edition has changed, altering edition for the connection.");
                            ConnectionAdapter adapter = new ConnectionAdapter(provider);
                            DbCommand cmd = connection.CreateCommand();
                            cmd.CommandText = string.Format("ALTER SESSION SET EDITION = {0}", Utils.AddQuotesIfNotQuoted(checkValue));
                            adapter.ExecuteNonQueryAdapter(cmd);
                            Logger.Log("Edition successfully altered for the connection.");
                        }
                        catch (Exception ex1)
                        {
                            Logger.Log("Error on altering Edition.");
                            Logger.Log(ex1);
                        }
                    }
                }
            }
            else
            {
                connection = defaultConn;
            }
            await Task.CompletedTask;
            return connection;
        }

        /// <summary>
        /// Creates a DbConnection based on the opened connection
        /// </summary>
        /// <returns></returns>
        public DbConnection GetConnection()
        {
            DbProvider provider = GetProvider(OracleDBProviderType.DotNetCore);
            // The returned connection is not tied to any owner URI and is not stored in the map.
            return provider.CreateDbProviderConnection();
        }

        /// <summary>
        /// get the current user from a connection
        /// </summary>
        /// <param name="ownerUri">Owner Uri mapped to the connection</param>
        public string GetCurrentUser(string ownerUri)
        {
            // Resolve the connection information which must exist
            if (!mapOwnerToConnectionPerssitDetails.TryGetValue(ownerUri, out ConnectionInfo connInfo))
                throw new InvalidOperationException("SpecifiedUri '" + ownerUri + "' does not have existing connection");

            // Return the cached value
            return connInfo.CurrentUser;
        }

        public DataModelConnection GetDataModelConnection(string ownerUri)
        {
            // Validate and resolve the connection info
            Validator.IsParamNotNull("ownerUri", ownerUri);
            if (!mapOwnerToConnectionPerssitDetails.TryGetValue(ownerUri, out ConnectionInfo connInfo))
                throw new InvalidOperationException("SpecifiedUri '" + ownerUri + "' does not have existing connection");

            // Created once per entry around the default connection, and reused until the entry is
            // removed.
            if (connInfo.DataModelConnection == null)
            {
                // Make sure we've created a connection for this type
                DbConnection conn;
                if (!connInfo.ConnInfoStorage.GetAConnectionBasedOnType(ConnectionType.Default, out conn))
                    throw new ArgumentException("Specified URI '" + ownerUri + "' does not have a default connection");

                DbProvider provider = GetProvider(OracleDBProviderType.DotNetCore);
                // Instantiate the data model connection
                connInfo.DataModelConnection = new DataModelConnection(conn, provider);
            }
            return connInfo.DataModelConnection;
        }

        /// <summary>
        /// Cancels the connection user query during the tab close/disconnect
        /// </summary>
        /// <param name="connDetails">Connection information</param>
        private void CancelConnctedUserQuery(OracleConnectionInfoStorage connDetails)
        {
            // Looks up by the storage's own owner URI. A missing entry means there is nothing to
            // cancel.
            if (mapOwnerToConnectionPerssitDetails.TryGetValue(connDetails.OwnerUri, out ConnectionInfo connInfo))
                connInfo.CancelTokenSrc?.Cancel();
        }

        /// <summary>
        /// Fetches the Current User identifier from the database
        /// </summary>
        /// <param name="connInfo">Connection Info storing the database connection along with other attributes</param>
        private async Task FetchCurrentUser(ConnectionInfo connInfo)
        {
            OracleConnectionInfoStorage connDetails = connInfo.ConnInfoStorage;
            try
            {
                if (connDetails.GetAConnectionBasedOnType(ConnectionType.Default, out DbConnection conn))
                {
                    // Open a data reader using the command
                    DbProvider provider = GetProvider(OracleDBProviderType.DotNetCore);
                    ConnectionAdapter adapter = new ConnectionAdapter(provider);
                    DbCommand cmd = conn.CreateCommand();
                    // SYS_CONTEXT returns the current schema, which follows ALTER SESSION SET
                    // CURRENT_SCHEMA rather than the logon user.
                    cmd.CommandText = "SELECT SYS_CONTEXT('USERENV', 'CURRENT_SCHEMA') AS CURRENT_USER FROM DUAL";
                    provider.SetDbProviderCommandInitialLOBFetchSize(cmd, ServerConfig.LanguageServerSettings.OracleLangServerSettingValues.QueryExecutionSettings.MaxFetchSize);
                    provider.SetDbProviderCommandInitialLongFetchSize(cmd, ServerConfig.LanguageServerSettings.OracleLangServerSettingValues.QueryExecutionSettings.MaxFetchSize);
                    DbDataReader reader = await adapter.ExecuteQueryAdapterAsync(cmd, connInfo.CancelTokenSrc.Token);
                    // Reads every row. DUAL gives one row, and the last value read wins.
                    while (await reader.ReadAsync(connInfo.CancelTokenSrc.Token))
                        connInfo.CurrentUser = (string)reader["CURRENT_USER"];
                }
            }
            catch (Exception ex)
            {
                // A cancelled fetch, for example one stopped by Disconnect, is logged and
                // swallowed. Any other failure reaches the connect caller.
                if (!connInfo.CancelTokenSrc.IsCancellationRequested)
                {
                    Logger.Log(ex);
                    throw;
                }
                else
                {
                    Logger.Log("Fetching of CURRENT USER information is cancelled.");
                }
            }
        }

        /// <summary>
        /// Process the configuration change event received from client
        /// </summary>
        /// <param name="newConfig">Updated configuration</param>
        /// <param name="oldConfig">old configuration</param>
        public async Task ConfigurationChangedNotificationProcessorAsync(
            OracleLangServerSettings newConfig,
            OracleLangServerSettings oldConfig,
            IContext context)
        {
            Logger.Log("process the configuration change event received from client");

            TNSAdminUpdatedEventParams param = new TNSAdminUpdatedEventParams
            {
                Updated = false
            };
            try
            {
                // If applying the settings throws, the event below can still go out with Updated
                // false and no locations.
                ServerConfig.Instance.Connection.UpdateSettings(newConfig.OracleLangServerSettingValues.Connection);
                param.TnsAdmin = ServerConfig.Instance.Connection.ConfigFilesLocation;
                param.WalletFileLocation = ServerConfig.Instance.Connection.WalletFileLocation;
                param.Updated = true;

            }
            catch (Exception ex)
            {
                Logger.Log(ex);
            }
            finally
            {
                Logger.Log("Configuration change event processed");
            }

            // Notify only if there was any change in the config.
            if (newConfig.OracleLangServerSettingValues.Connection.ConfigFilesLocation != oldConfig.OracleLangServerSettingValues.Connection.ConfigFilesLocation
                || newConfig.OracleLangServerSettingValues.Connection.WalletFileLocation != oldConfig.OracleLangServerSettingValues.Connection.WalletFileLocation)
            {
                // Sent only when the config folder or the wallet location differs between the old
                // and new settings. Other connection setting changes send nothing.
                await HostingProviderService.SendEventToChannelAsync<TNSAdminUpdatedEventParams>(TNSAdminUpdatedEvent.Event, param);
            }
        }

        protected async Task<GetSchemasResponse> GetSchemasRequestProcessorAsync(IContext<GetSchemasResponse> context, GetSchemasRequestParameters reqParams)
        {
            try
            {
                Logger.Log(string.Format("Get schemas request, OwnerUri-{0}, WindowUri-{1}", reqParams.OwnerUri, reqParams.WindowUri));
                // Returns once the work is scheduled. The response comes later from the background
                // work.
                StartGetSchemasRequestProcessor(context, reqParams);
                Logger.Log("Get schemas request processing started.");
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
                // Reached only if scheduling fails. The client then gets an empty schema list.
                var response = new GetSchemasResponse()
                {
                    Schemas = new List<string>(),
                    ExecutionId = reqParams.ExecutionId,
                    OwnerUri = reqParams.OwnerUri,
                    WindowUri = reqParams.WindowUri,
                    UserIdUsedToConnect = string.Empty
                };
                await context.SendResultAsync(response);
            }

            return null;
        }

        private void StartGetSchemasRequestProcessor(IContext<GetSchemasResponse> context, GetSchemasRequestParameters reqParams)
        {
            Task.Run(() =>
            {
                // The callee is async void, so this task completes at the callee's first await.
                // Later failures are handled by the callee's own try blocks.
                StartGetSchemasRequestProcessorContinue(context, reqParams);
            })
            .ContinueWithOnFaulted(null);
        }

        private async void StartGetSchemasRequestProcessorContinue(IContext<GetSchemasResponse> contextForRequest, GetSchemasRequestParameters reqParams)
        {
            Logger.Log("Processing GetSchemas Request");
            var schemas = new List<string>();
            string errorMessage = string.Empty;
            string userIdUsedToConnect = string.Empty;
            DbConnection dbconn = null;
            try
            {
                // A throwaway storage built from the request attributes. This connection is never
                // cached or registered for cancel.
                var connInfo = new OracleConnectionInfoStorage(reqParams.OwnerUri, reqParams.WindowUri, reqParams.ConnectionAttributes);
                // alterSession is false, so schemas are listed from the logon session and any
                // CurrentSchema setting is ignored.
                dbconn = await GetNewDatabaseConnectionExt(connInfo, false);
                if (dbconn != null)
                {
                    DbProvider provider = GetProvider(OracleDBProviderType.DotNetCore);
                    // Without a connection string, the user comes from the attributes. With one,
                    // it comes from the USER ID key, and a blank value leaves it empty.
                    if (string.IsNullOrWhiteSpace(reqParams.ConnectionAttributes.ConnectionString))
                    {
                        userIdUsedToConnect = reqParams.ConnectionAttributes.UserID;
                    }
                    else
                    {
                        var conStrBuilder = provider.CreateDbProviderConnectionStringBuilder(reqParams.ConnectionAttributes.ConnectionString);
                        var userId = conStrBuilder["USER ID"] as string;
                        if (!string.IsNullOrWhiteSpace(userId))
                        {
                            userIdUsedToConnect = userId;
                        }
                    }

                    ConnectionAdapter adapter = new ConnectionAdapter(provider);
                    DbCommand cmd = dbconn.CreateCommand();
                    cmd.CommandText = @"SELECT USERNAME FROM ALL_USERS ORDER BY USERNAME";
                    DbDataReader reader = await adapter.ExecuteQueryAdapterAsync(cmd);
                    while (await reader.ReadAsync())
                        schemas.Add((string)reader["USERNAME"]);
                }
            }
            catch (Exception ex)
            {
                // The error goes back in the response, together with whatever schemas were read
                // before the failure.
                errorMessage = ex.Message;
                Logger.Log(ex);
            }
            finally
            {
                // Closed and disposed here whether the query succeeded or not.
                if (dbconn != null)
                {
                    if (dbconn.State == ConnectionState.Open)
                    {
                        dbconn.Close();
                    }
                    dbconn.Dispose();
                }
            }

            var response = new GetSchemasResponse()
            {
                Schemas = schemas,
                ExecutionId = reqParams.ExecutionId,
                OwnerUri = reqParams.OwnerUri,
                WindowUri = reqParams.WindowUri,
                UserIdUsedToConnect = userIdUsedToConnect,
                ErrorMessage = errorMessage
            };
            try
            {
                // A send failure is only logged, since no caller is left to report it to.
                await contextForRequest.SendResultAsync(response);
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
            }
            Logger.Log("GetSchemas Request Processed");
        }

        #endregion ConnectionService methods

        #region ConnectionProvider methods

        internal void OnDbDisconnect(string ownerUri, bool showMessage)
        {
            //Notify js side to update UI.
            var param = new dbConnectDisconnectEventParams();
            param.OwnerUri = ownerUri;
            param.Connected = false;
            // A message is shown only if requested, if the URI still has an entry, and if the URI
            // is not the one a client disconnect request is closing right now. This is computed
            // before the removal below, which drops the entry.
            param.ShowMessage = showMessage && mapOwnerToConnectionPerssitDetails.TryGetValue(ownerUri, out ConnectionInfo outValue) && (string.IsNullOrEmpty(m_currentDisconnectingDoc) || !string.Equals(m_currentDisconnectingDoc, ownerUri, StringComparison.Ordinal));

            //Remove the associated connections
            RemoveConnectionsForDoc(ownerUri);
            // Not awaited. The method returns before delivery.
            HostingProviderService.SendEventToChannelAsync<dbConnectDisconnectEventParams>(dbConnectDisconnectEvent.Event, param);
        }

        internal void RemoveConnectionsForDoc(string ownerUri)
        {
            try
            {
                // Remove doc connections if any
                if (mapOwnerToConnectionPerssitDetails.TryGetValue(ownerUri, out ConnectionInfo curConn))
                {
                    OracleConnectionInfoStorage connDetails = curConn.ConnInfoStorage;

                    // Close ALL connections
                    CloseAllConnections(ConnectionType.Default, connDetails, true);

                    // Remove the DB connections
                    connDetails.RemoveAllDBConnections();

                    // Cleanup the dictionary
                    mapOwnerToConnectionPerssitDetails.TryRemove(ownerUri, out _);
                }
            }
            catch (Exception ex)
            {
                Logger.Log("Error on removing connections created for the document.");
                Logger.Log(ex);
            }
        }

        internal void OnDbConnect(DbConnection connection, string ownerUri, string connectionString, string tnsAdmin, string walletLocation, Dictionary<string, string> connectionInfo, bool showMessage)
        {
            // Include and open the default database connection
            var connectProperties = new ConnectionProperties()
            {
                ConnectionString = connectionString,
                TnsAdmin = tnsAdmin,
                WalletLocation = walletLocation
            };
            // The window URI is the owner URI here. The given connection is stored as Default,
            // with no open or ALTER applied to it.
            var connDetails = new OracleConnectionInfoStorage(ownerUri, ownerUri, connectProperties);
            connDetails.AddDBConnection(ConnectionType.Default, connection);

            // Cache the connection using the doc uri as the key
            var connInfo = new ConnectionInfo()
            {
                ConnInfoStorage = connDetails,
                CurrentUser = string.Empty,
                CancelTokenSrc = new CancellationTokenSource(),
                NotifiedSubscribers = false
            };
            // Overwrites any entry already held for this URI, and the old entry's connections are
            // not closed here. NotifiedSubscribers false makes the next OnUpdateConnection fetch
            // the user and notify.
            mapOwnerToConnectionPerssitDetails[ownerUri] = connInfo;

            var param = new dbConnectDisconnectEventParams();
            param.OwnerUri = ownerUri;
            param.Connected = true;
            param.ShowMessage = showMessage;
            // connectionInfo must hold the USER ID, DATA SOURCE and DBA PRIVILEGE keys. A missing
            // key throws after the entry is already cached.
            param.UserId = connectionInfo["USER ID"];
            param.DataSource = connectionInfo["DATA SOURCE"];
            param.DbaPrivilege = connectionInfo["DBA PRIVILEGE"];
            param.connectionId = connDetails.ConnectionId.ToString();
            HostingProviderService.SendEventToChannelAsync<dbConnectDisconnectEventParams>(dbConnectDisconnectEvent.Event, param);
        }

        internal async Task OnUpdateConnection(string ownerUri)
        {
            if (mapOwnerToConnectionPerssitDetails.TryGetValue(ownerUri, out ConnectionInfo connInfo))
            {
                // The first update after OnDbConnect fetches the user and notifies. Later updates
                // notify only when the container or edition has changed.
                if (!connInfo.NotifiedSubscribers)
                {
                    //fetch the current user
                    await FetchCurrentUser(connInfo);
                    NotifyOnConnection(connInfo.ConnInfoStorage, ConnectionType.Default, ConnectionSource.Editor);
                    connInfo.NotifiedSubscribers = true;
                }
                else
                {
                    // Check if the container or Edition has changed.  Notify if changed.  
                    connInfo.ConnInfoStorage.GetAConnectionBasedOnType(ConnectionType.Default, out DbConnection conn);
                    // Compares against the LanguageService connection, which
                    // GetOrOpenConnectionAsync realigns the next time it is requested.
                    connInfo.ConnInfoStorage.GetAConnectionBasedOnType("LanguageService", out DbConnection langConn);
                    if (conn != null && langConn != null)
                    {
                        bool changed = false;
                        DbProvider provider = GetProvider(OracleDBProviderType.DotNetCore);
                        var checkValue = provider.GetPDBName(conn);
                        if (!string.IsNullOrEmpty(checkValue))
                        {
                            var connValue = provider.GetPDBName(langConn);
                            if (!checkValue.Equals(connValue, StringComparison.Ordinal))
                            {
                                changed = true;
                            }
                        }
                        checkValue = provider.GetDatabaseEditionName(conn);
                        if (!string.IsNullOrEmpty(checkValue))
                        {
                            var connValue = provider.GetDatabaseEditionName(langConn);
                            if (!checkValue.Equals(connValue, StringComparison.Ordinal))
                            {
                                changed = true;
                            }
                        }
                        // Either difference triggers a single notification for the Default type.
                        if (changed)
                        {
                            NotifyOnConnection(connInfo.ConnInfoStorage, ConnectionType.Default, ConnectionSource.Editor);
                        }
                    }
                }
            }
        }

        internal bool IsDisconnected(string ownerUri)
        {
            bool disconnected = true;
            // An unknown URI counts as disconnected. The flag checked here is set by Disconnect.
            if (mapOwnerToConnectionPerssitDetails.TryGetValue(ownerUri, out ConnectionInfo connInfo) && connInfo != null && !connInfo.Disconnected)
            {
                disconnected = false;
            }
            return disconnected;
        }
        #endregion ConnectionProvider methods
    }
}
