/*
 * Registers the data explorer's request and event handlers with the communication manager, and
 * implements two of them: fetching an object's basic properties and running a code object. Both
 * handlers first check their parameters. They then start the work on a background task wrapped by
 * DataExplorerRequestProcessor and record that task in m_dataExplorerTasksInProgress under the
 * connection URI, guarded by tasksInProgressLockObj. A continuation removes the task from that
 * record when it ends. The property fetch uses the connection service's "Default" connection for
 * the URI and sends its result through the request context, or reports a lost connection by
 * throwing DataExplorerException out of the background work.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Oracle.Management.Omo;
using Oracle.Tools.Shared.DataModel;
using ZalraNia.Contract;
using ZalraNia.Infrastructure;
using ZalraNia.Localization;
using ZalraNia.Services.ConnectionManager;
using ZalraNia.Services.ConnectionManager.Contracts;
using ZalraNia.Services.DataExplorer.Contracts;
using ZalraNia.Services.LanguageService;
using ZalraNia.Utilities;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.Common;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;

namespace ZalraNia.Services.DataExplorer
{
    partial class DataExplorerService : IHostedService, IOracleDbProviderNotify
    {
        private const string TAB = "  ";
        private const string DOUBLETAB = "    ";
        private const string SEPARATOR = ":";
        private const string NOTNULLCLAUSE = "NOT NULL";
        /// <summary>
        /// Null until Initialize assigns it from the factory's service registry.
        /// </summary>
        private LanguageServiceProvider LanguageServiceInstance = null;

        public ICommunicationManager HostingProviderService { get; private set; }
        private SemaphoreSlim ExplorerConnSemaphore => explorerConnSemaphoreObj.Value;

        public ConcurrentDictionary<string, string> ExplorerEditors => editors.Value;

        /// <summary>
        /// Keyed by object type; each entry turns a RunCodeObjectRequestParams into the restriction
        /// list for that type. It is publicly readable but can only be assigned inside this class.
        /// </summary>
        public Dictionary<OracleDDEXObjectTypes, Func<RunCodeObjectRequestParams, List<OracleDDEXRestriction>>> restrictionsMapper { get; private set; }
        /// <summary>
        /// Maps one object type to another. It is publicly readable but can only be assigned inside
        /// this class.
        /// </summary>
        public Dictionary<OracleDDEXObjectTypes, OracleDDEXObjectTypes> ChildrenMap { get; private set; }

        /// <summary>
        /// Stores the hosting provider, then wires every request and event handler of this service
        /// to it, passing true as the final argument of each registration. The handlers can only be
        /// reached through the hosting provider after this runs.
        /// </summary>
        public override void Initialize(ICommunicationManager hostingProvider)
        {
            HostingProviderService = hostingProvider;
            hostingProvider.AddRequestHandler(DataExplorerFetchBasicObjectPropertiesRequest.Type, FetchBasicObjectPropertiessRequestProcessorAsync,true);
            // Hooks ConnectionDisconnectingHandlerAsync into the connection service so this
            // service takes part when a connection is being disconnected.
            LanguageServerHost.Instance.ServiceRegistry.GetService<ConnectionServiceProvider>().RegisterOnDisconnectingTask(ConnectionDisconnectingHandlerAsync);

            hostingProvider.AddRequestHandler(DataExplorerFetchSourceRequest.Type, FetchSourceRequestProcessorAsync,true);

            hostingProvider.AddRequestHandler(DataExplorerSaveToDatabaseRequest.Type, SaveToDatabaseRequestProcessorAsync,true);

            hostingProvider.AddRequestHandler(RunCodeObjectRequest.Type, RunCodeObjectRequestRequestProcessorAsync, true);

            hostingProvider.AddEventListenerHandler(DataExplorerInitializedEvent.Type, DataExplorerInitializedEventProcessorAsync, true);
            hostingProvider.AddEventListenerHandler(DataExplorerEditorOpenedEvent.Type,DataExplorerEditorOpenedEventProcessorAsync,true);

            hostingProvider.AddRequestHandler(DataExplorerGetObjectsRequest.Type, GetObjectsRequestProcessorAsync, true);

            LanguageServiceInstance = Factory.GetServiceRegistry().GetService<LanguageServiceProvider>();

            hostingProvider.AddRequestHandler(DataExplorerShowObjectDataRequest.Type, ShowObjectDataRequestProcessorAsync, true);

            hostingProvider.AddRequestHandler(DataExplorerDescribeObjectRequest.Type, DescribeObjectRequestProcessorAsync, true);
            hostingProvider.AddRequestHandler(DataExplorerGenerateStatementRequest.Type, GenerateStatementRequestProcessorAsync, true);
            hostingProvider.AddRequestHandler(CompileCodeObjectRequest.Type, CompileObjectRequestProcessorAsync, true);
            hostingProvider.AddRequestHandler(PlsqlDebugRequest.Type, PlsqlDebugRequestProcessorAsync, true);
            hostingProvider.AddRequestHandler(PlsqlValidateSettingsRequest.Type, PlsqlValidateSettingsRequestProcessorAsync, true);
            hostingProvider.AddRequestHandler(GetIPAddressesRequest.Type, GetIPAddressesRequestProcessorAsync, true);
            hostingProvider.AddRequestHandler(PlsqlVerifyIPAddressRequest.Type, PlsqlVerifyIPAddressRequestProcessorAsync, true);
        }

        /// <summary>
        /// Always returns null. The real response is sent later from the background task through
        /// the context. This catch only sees failures from the null checks or from starting the
        /// task, not errors raised inside the background work.
        /// </summary>
        private async Task<DataExplorerFetchBasicObjectPropertiesResponse> FetchBasicObjectPropertiessRequestProcessorAsync(IContext<DataExplorerFetchBasicObjectPropertiesResponse> context, DataExplorerFetchBasicObjectPropertiesParams fetchParams)
        {
            try
            {
                Validator.IsParamNotNull(nameof(fetchParams), fetchParams);
                Validator.IsParamNotNull(nameof(context), context);

                Logger.Log("Fetching basic properties request processing - Start");

                // Not awaited: the method returns as soon as the task has been started and
                // recorded.
                StartFetchBasicObjectPropertiessRequestProcessor(context, fetchParams);

                Logger.Log("Fetching basic properties request processing - Done");
            }
            catch (Exception e)
            {
                Logger.Log(e);

                await context.SendExceptionAsync(e);
            }

            Logger.Log("Fetch basic properties request processed.");
            return null;
        }

        private void StartFetchBasicObjectPropertiessRequestProcessor(IContext<DataExplorerFetchBasicObjectPropertiesResponse> context, DataExplorerFetchBasicObjectPropertiesParams fetchParams)
        {
            // The work delegate is handed to DataExplorerRequestProcessor together with the
            // connection URI and the context, so the wrapper receives whatever the continuation
            // method throws.
            Task fetchBasicObjectPropertiesTask = Task.Run(() => DataExplorerRequestProcessor<DataExplorerFetchBasicObjectPropertiesResponse>(async () =>
            {
                await FetchBasicObjectPropertiessRequestProcessorContinue(context, fetchParams);
            }, fetchParams.ConnectionUri, context));

            //Usage of extension method,used for non-UI threads
            fetchBasicObjectPropertiesTask.ContinueWithUpdatingTasksInProgress(Utils.RemoveFromTasksInProgress, m_dataExplorerTasksInProgress, fetchParams.ConnectionUri, tasksInProgressLockObj, fetchBasicObjectPropertiesTask);

            //Add the data explorer task into queue.
            Utils.AddToTasksInProgress(m_dataExplorerTasksInProgress, fetchParams.ConnectionUri, fetchBasicObjectPropertiesTask, tasksInProgressLockObj);
        }

        private async Task<DataExplorerFetchBasicObjectPropertiesResponse> FetchBasicObjectPropertiessRequestProcessorContinue(IContext<DataExplorerFetchBasicObjectPropertiesResponse> context, DataExplorerFetchBasicObjectPropertiesParams fetchParams)
        {
            DbConnection connection = null;
            DbProvider dbProvider = null;
            // Starts as true, so a failed open, a null connection, or a connection not in the Open
            // state all end in the DataExplorerException below, and no result is sent.
            bool connectionLost = true;
            try
            {
                dbProvider = ConnectionServiceProvider.GetProvider(OracleDBProviderType.ODPDotNet);
                try
                {
                    // Open failures are only logged here; connection stays null and connectionLost
                    // stays true.
                    connection = await LanguageServerHost.Instance.ServiceRegistry.GetService<ConnectionServiceProvider>().GetOrOpenConnectionAsync(fetchParams.ConnectionUri, "Default");
                }
                catch (Exception e)
                {
                    Logger.Log(e);
                }
                if (connection != null && connection.State == System.Data.ConnectionState.Open)
                {
                    connectionLost = false;
                    DBObjectBasicProps objectToReturn = null;
                    // Collection nodes are resolved to a single object using ParentName instead of
                    // ObjectName. For example, ORACLE_SCHEMA_TABLES with ParentName "EMP" queries
                    // ORACLE_SCHEMA_TABLE "EMP" in SchemaName.
                    if (fetchParams.ObjectType == OracleDDEXObjectTypes.ORACLE_SCHEMA_TABLES)
                    {
                        objectToReturn = DBObjectBasicProps.GetBasicPropertiesFromDB(OracleDDEXObjectTypes.ORACLE_SCHEMA_TABLE, fetchParams.ParentName, fetchParams.SchemaName, connection, dbProvider);
                    }
                    else if (fetchParams.ObjectType == OracleDDEXObjectTypes.ORACLE_SCHEMA_VIEWS || fetchParams.ObjectType == OracleDDEXObjectTypes.ORACLE_SCHEMA_MVIEWS)
                    {
                        objectToReturn = DBObjectBasicProps.GetBasicPropertiesFromDB(OracleDDEXObjectTypes.ORACLE_SCHEMA_VIEW, fetchParams.ParentName, fetchParams.SchemaName, connection, dbProvider);
                    }
                    else if (fetchParams.ObjectType == OracleDDEXObjectTypes.ORACLE_USER || fetchParams.ObjectType == OracleDDEXObjectTypes.ORACLE_USERS)
                    {
                        objectToReturn = DBObjectBasicProps.GetBasicPropertiesForUserFromDB(fetchParams.ObjectName, connection, dbProvider);
                    }
                    else
                    {
                        // Any other type is queried as given, using ObjectName and SchemaName.
                        objectToReturn = DBObjectBasicProps.GetBasicPropertiesFromDB(fetchParams.ObjectType, fetchParams.ObjectName, fetchParams.SchemaName, connection, dbProvider);
                    }

                    await context.SendResultAsync(new DataExplorerFetchBasicObjectPropertiesResponse()
                    {
                        //Build result here, Server should send suitable data that UI publisher can directly consume.
                        Object = objectToReturn
                    });
                }
            }
            catch (Exception e)
            {
                Logger.Log(e);

                // Utils.IsConnectionLost decides the outcome. If the connection is lost, nothing
                // is sent here and the exception below is thrown instead. Otherwise the error goes
                // to the client and the method returns null.
                connectionLost = Utils.IsConnectionLost(connection, dbProvider, e);

                if (!connectionLost)
                {
                    await context.SendExceptionAsync(e);
                }
            }

            if (connectionLost)
            {
                // Thrown out of the background delegate, so it reaches
                // DataExplorerRequestProcessor rather than the client directly.
                throw new DataExplorerException(DataExplorerExceptionCodes.Error_NotConnectedToOracle, LocalizedResources.CouldnotFindConnection);
            }            

            Logger.Log("Fetch basic properties request processed");
            return null;
        }       

        /// <summary>
        /// Unlike the property fetch, this handler answers the request at once with an empty
        /// RunCodeObjectResponse before starting the work. The run itself then proceeds detached
        /// from the request's reply.
        /// </summary>
        private async Task<RunCodeObjectResponse> RunCodeObjectRequestRequestProcessorAsync(IContext<RunCodeObjectResponse> context, RunCodeObjectRequestParams runParams)
        {
            try
            {
                Validator.IsParamNotNull(nameof(runParams), runParams);
                Validator.IsParamNotNull(nameof(context), context);

                Logger.Log("Run code object request processing - Start");

                // Sent before the background task starts, so the request completes even if the run
                // takes long.
                await context.SendResultAsync(new RunCodeObjectResponse());

                RunCodeObjectRequestRequestProcessor(context, runParams);

                Logger.Log("Run code object request processing - Done");
            }
            catch(Exception ex)
            {
                Logger.Log("Run code object request processing - Failed");
                Logger.Log(ex);
                await context.SendExceptionAsync(ex);
            }

            return null;
        }

        /// <summary>
        /// Same start, track and remove pattern as the property fetch, keyed by
        /// runParams.ConnectionUri.
        /// </summary>
        private void RunCodeObjectRequestRequestProcessor(IContext<RunCodeObjectResponse> context, RunCodeObjectRequestParams runParams)
        {
            // Runs StartRunCodeObjectRequestProcessorContinue inside DataExplorerRequestProcessor
            // with the run's connection URI and context.
            Task runCodeObjectRequestProcessorTask = Task.Run(() => DataExplorerRequestProcessor<RunCodeObjectResponse>(async () =>
            {
                await StartRunCodeObjectRequestProcessorContinue(context, runParams);

            }, runParams.ConnectionUri, context));

            //Usage of extension method,used for non-UI threads
            runCodeObjectRequestProcessorTask.ContinueWithUpdatingTasksInProgress(Utils.RemoveFromTasksInProgress, m_dataExplorerTasksInProgress, runParams.ConnectionUri, tasksInProgressLockObj, runCodeObjectRequestProcessorTask);

            //Add the data explorer task into queue.
            Utils.AddToTasksInProgress(m_dataExplorerTasksInProgress, runParams.ConnectionUri, runCodeObjectRequestProcessorTask, tasksInProgressLockObj);
        }
    }
}
