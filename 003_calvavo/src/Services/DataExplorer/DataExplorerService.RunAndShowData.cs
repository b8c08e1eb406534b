/*
 * Runs a stored function, procedure or package method chosen in the data explorer and reports the
 * outcome to the client as script execution events. The run path first gets an open connection for
 * the request's connection URI. It then checks that the object, or for package methods its package
 * body, exists and is valid, and fetches its parameters using a child type and restrictions chosen
 * by object type. Finally it marks return values and directions and hands one QueryInfo with bind
 * variables to the script execution service. Debug runs store a DebugSessionProps in
 * m_debugSessions, from which Cancel removes and releases an entry by key. Show-object-data
 * requests run as background tasks registered per connection URI in m_dataExplorerTasksInProgress,
 * which Cancel and the disconnect handler consult.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Data;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using ZalraNia.Contract;
using ZalraNia.Infrastructure;
using ZalraNia.Utilities;
using ZalraNia.Localization;
using Oracle.Tools.Shared.DataModel;
using ZalraNia.Services.ConnectionManager;
using System.Data.Common;
using Oracle.Tools.Shared.Stackparser;
using ZalraNia.Services.ConnectionManager.Contracts;
using ZalraNia.Services.ScriptExecutionService.Contracts;
using ZalraNia.Services.ScriptExecutionService;
using ZalraNia.Services.DataExplorer.Contracts;

using Oracle.Management.Omo;

namespace ZalraNia.Services.DataExplorer
{
    /// <summary>
    /// DataExplorerService implements both Hosted and Host Services
    /// </summary>
    internal partial class DataExplorerService : IHostedService, IOracleDbProviderNotify
    {        
        /// <summary>
        /// Executes the rest of the StartRunCodeObjectRequestProcessor function in the background.
        /// </summary>
        private async Task StartRunCodeObjectRequestProcessorContinue(IContext<RunCodeObjectResponse> context, RunCodeObjectRequestParams runParams)
        {
            DbConnection connection = null;
            DbProvider dbProvider = null;
            // connectionLost starts true so that failing to get an open connection, which is only
            // logged, still ends in the not-connected exception after the try block.
            bool connectionLost = true, executionCancelled = false;
            bool debugConnectionCreated = false;
            try
            {
                // The pooled provider is used for the object property lookup and later by
                // Utils.IsConnectionLost to classify a failure.
                dbProvider = ConnectionManager.ConnectionServiceProvider.GetProvider(OracleDBProviderType.Pooled);
                ConnectionServiceProvider connectionService = null;
                try
                {
                    // Any error while getting the service or opening the connection is logged and
                    // swallowed; connection then stays null and the open-state check below skips
                    // the whole run.
                    connectionService = LanguageServerHost.Instance.ServiceRegistry.GetService<ConnectionServiceProvider>();
                    connection = await connectionService.GetOrOpenConnectionAsync(runParams.ConnectionUri, "Default");
                }
                catch (Exception exConnection)
                {             
                    Logger.Log(exConnection);
                }              
                
                if (connection != null && connection.State == ConnectionState.Open)
                {
                    connectionLost = false;
                    DBObjectBasicProps basicProps = null;
                    // For package functions and procedures the existence and validity check is
                    // made on the package body named by ParentName, not on the method itself.
                    if (runParams.ObjectType != OracleDDEXObjectTypes.PackageFunction && runParams.ObjectType != OracleDDEXObjectTypes.PackageProcedure)
                    {
                        basicProps = DBObjectBasicProps.GetBasicPropertiesFromDB(runParams.ObjectType, runParams.ObjectName, runParams.SchemaName, connection, dbProvider);
                    }
                    else
                    {
                        basicProps = DBObjectBasicProps.GetBasicPropertiesFromDB(OracleDDEXObjectTypes.PackageBody, runParams.ParentName, runParams.SchemaName, connection, dbProvider);
                    }
                    if (!basicProps.ObjectExists || basicProps.status == Oracle.Tools.Shared.DataModel.Status.INVALID)
                    {
                        // Object does not exist or it is invalid. Bail.
                        throw new Exception(
                            string.Format(LocalizedResources.CodeObjNotExistOrInvalid, runParams.SchemaName, runParams.ObjectName)
                            );
                    }

                    // Find the children type to be fetched
                    OracleDDEXObjectTypes childType = GetChildrenType(runParams.ObjectType);

                    // Build restrictions
                    var restrictions = GetRestrictions(runParams);

                    // This data model connection is passed to GetParameters together with the raw
                    // connection.
                    var connService = connectionService.GetDataModelConnection(runParams.ConnectionUri);

                    // Fetch parameter information
                    List<object> parameters = await GetParameters(connection, dbProvider, childType, restrictions.ToArray(), connService);

                    // Must run before the bind variables are built, because it sets the direction
                    // and return-value flags on the same parameter objects that become binds.
                    SetAdditionalProperties(runParams, parameters);

                    // Build QueryInfos
                    List<QueryInfo> queryInfos = new List<QueryInfo>();
                    // Only one QueryInfo is built; the list exists because the script execution
                    // service takes a list.
                    QueryInfo queryInfo = new QueryInfo();
                    if (runParams.ObjectType == OracleDDEXObjectTypes.PackageFunction || runParams.ObjectType == OracleDDEXObjectTypes.PackageProcedure)
                    {
                        // Builds a quoted, dot-separated name, e.g. schema HR, package PKG and
                        // method RUN give "HR"."PKG"."RUN"; quoted identifiers keep the stored
                        // case.
                        queryInfo.QueryString = '"' + runParams.SchemaName + "\".\"" + runParams.ParentName + "\".\"" + runParams.ObjectName + '"';
                    }
                    else
                    {
                        queryInfo.QueryString = '"' + runParams.SchemaName + "\".\"" + runParams.ObjectName + '"';
                    }

                    DebugSessionProps debugSessionProps = null;
                    if (runParams.IsDebug)
                    {
                        debugSessionProps = new DebugSessionProps();
                        // Keyed by connection URI and overwrites any earlier session under that
                        // key; the same object is passed to the script execution service below.
                        m_debugSessions[runParams.ConnectionUri] = debugSessionProps;
                        queryInfo.QueryType = QueryType.ObjectDebug;
                        queryInfo.DebugHostIP = runParams.DebugHostIP;
                        queryInfo.DebugPort = runParams.DebugPort;
                    }
                    else
                    {
                        queryInfo.QueryType = QueryType.ObjectData;
                    }
                    queryInfos.Add(queryInfo);

                    // Attach collected bind variables to this QueryInfo
                    foreach (CodeObjectParameterBase param in parameters)
                    {
                        BindVariable singleBind = new BindVariable(param);

                        // Every parameter starts bound as NULL; one with a declared default
                        // instead gets the "<DEFAULT>" marker with null binding turned off.
                        singleBind.Value = "<NULL>";
                        singleBind.UseNullValueForBinding = true;

                        if (param.HasDefault)
                        {
                            singleBind.Value = "<DEFAULT>";
                            singleBind.UseNullValueForBinding = false;
                        }

                        queryInfo.BindVariables.Add(param.Name, singleBind);
                    }

                    // Execute the query
                    ScriptExecutionService.ScriptExecutionService ses = LanguageServerHost.Instance.ServiceRegistry.GetService<ScriptExecutionService.ScriptExecutionService>();
                    // Only owner, connection and execution id are set here; the query itself
                    // travels in queryInfos, and the call returns whether the run was cancelled
                    // and whether a debug connection was made.
                    ScriptExecutionRequestParams scriptExecutionParams = new ScriptExecutionRequestParams();
                    scriptExecutionParams.OwnerUri = runParams.OwnerUri;
                    scriptExecutionParams.ConnectionUri = runParams.ConnectionUri;
                    scriptExecutionParams.ExecutionId = runParams.ExecutionId;                    
                    (executionCancelled, debugConnectionCreated) = await ses.ScriptExecutionRequestProcessorContinue(scriptExecutionParams, queryInfos, debugSessionProps);
                }
            }
            catch (Exception exContinue)
            {
                Logger.Log(exContinue);
                // Any failure, including the missing-or-invalid object exception above, is
                // classified here: a lost connection sends no message and leads to the
                // not-connected exception below, while any other error goes to the client as an
                // error message for this execution.
                connectionLost = Utils.IsConnectionLost(connection, dbProvider, exContinue);
                if (!connectionLost)
                {
                    ScriptExecutionMessageEventParams p = new ScriptExecutionMessageEventParams()
                    {
                        OwnerUri = runParams.OwnerUri,
                        QueryId = string.Empty,
                        SqlQuery = string.Empty,
                        MessageType = ScriptExecutionMessageType.Error,
                        Message = exContinue.Message,
                        ExecutionId = runParams.ExecutionId,
                        MessageId = Guid.NewGuid().ToString()
                    };
                    await ((IEventSender)HostingProviderService).SendEventToChannelAsync(ScriptExecutionMessageEvent.Event, p);
                }
            }

            // Thrown outside the catch, so a lost connection never sends the finished event.
            if (connectionLost)
            {
                throw new DataExplorerException(DataExplorerExceptionCodes.Error_NotConnectedToOracle, LocalizedResources.CouldnotFindConnection);
            }

            // Sent after success and after a reported error alike; a cancelled run is a Warning
            // with the cancellation text, otherwise Info with an empty message.
            ScriptExecutionFinishedEventParams SEFparams = new ScriptExecutionFinishedEventParams()
            {
                OwnerUri = runParams.OwnerUri,
                ExecutionId = runParams.ExecutionId,
                MessageType = executionCancelled ? MessageType.Warning : MessageType.Info,
                Message = executionCancelled ? LocalizedResources.ScriptExecutionCancelled : string.Empty,
                DebugSessionId = runParams.DebugSessionId,
                DebugConnectionCreated = debugConnectionCreated
            };
            await ((IEventSender)HostingProviderService).SendEventToChannelAsync(ScriptExecutionFinishedEvent.Event, SEFparams);
        }

        /// <summary>
        /// Sets direction and return-value flags on each parameter in place. Standalone functions
        /// always have a return value, package methods only when HasReturnValue finds one, and
        /// procedures or any other type none. With a return value, the entry at Ordinal 0 gets the
        /// ReturnValue direction and every entry is flagged as a function parameter; otherwise
        /// directions come from ConvertDirection. Entries that are not CodeObjectParameterBase are
        /// left untouched.
        /// </summary>
        private void SetAdditionalProperties(RunCodeObjectRequestParams runParams, List<object> parameters)
        {
            bool hasReturnValue = false;
            switch (runParams.ObjectType)
            {
                case OracleDDEXObjectTypes.Function:
                    hasReturnValue = true;
                    break;
                case OracleDDEXObjectTypes.PackageFunction:
                case OracleDDEXObjectTypes.PackageProcedure:
                    hasReturnValue = HasReturnValue(parameters);
                    break;
            }
            foreach (object param in parameters)
            {
                if (param is CodeObjectParameterBase dbParam)
                {
                    // when there is no parameters, all queries join v$return_value on position 0
                    // set the Ordinal of return value to 0
                    if (hasReturnValue && dbParam.Ordinal == 0)
                    {
                        dbParam.IsFunctionParameter = true;
                        dbParam.IsReturnValue = true;
                        dbParam.DbDirection = ParameterDirection.ReturnValue;
                    }
                    else if (hasReturnValue)
                    {
                        dbParam.IsFunctionParameter = true;
                        dbParam.DbDirection = ConvertDirection(dbParam.Direction);
                    }
                    else
                    {
                        dbParam.DbDirection = ConvertDirection(dbParam.Direction);
                    }
                }
            }
        }

        /// <summary>
        /// Looks for an entry named "ReturnValue" with the double quotes included whose direction
        /// maps to Output; the first such entry ends the search, and an entry of that name with any
        /// other direction does not count.
        /// </summary>
        private bool HasReturnValue(List<object> parameters)
        {
            bool result = false;
            foreach (object param in parameters)
            {
                if (param is CodeObjectParameterBase parm && parm.Name == "\"ReturnValue\"")
                {
                    if(ConvertDirection(parm.Direction) == ParameterDirection.Output)
                    {
                        result = true;
                        break;
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Matches the text exactly and case-sensitively, e.g. "IN/OUT" and "IN-OUT" both give
        /// InputOutput, and any unlisted text also falls back to InputOutput. The dictionary is
        /// rebuilt on every call, and a null direction makes ContainsKey throw
        /// ArgumentNullException.
        /// </summary>
        private static ParameterDirection ConvertDirection(string direction)
        {
            Dictionary<string, ParameterDirection> dict = new Dictionary<string, ParameterDirection>();
            dict.Add("IN", ParameterDirection.Input);
            dict.Add("OUT", ParameterDirection.Output);
            dict.Add("IN-OUT", ParameterDirection.InputOutput);
            dict.Add("IN/OUT", ParameterDirection.InputOutput);
            dict.Add("RETURN VALUE", ParameterDirection.ReturnValue);
            if (dict.ContainsKey(direction))
            {
                return dict[direction];
            }
            return ParameterDirection.InputOutput;
        }


        /// <summary>
        /// Return the type of object (child type) that needs to be fetched as part of the passed in 
        /// objectType of method.
        /// </summary>
        /// <param name="objectType"></param>
        /// <returns></returns>
        private OracleDDEXObjectTypes GetChildrenType(OracleDDEXObjectTypes objectType)
        {
            // Built on first use and kept in ChildrenMap. Function and Procedure map to their own
            // parameter types while both package method types share PackageMethodParameter; any
            // other type, such as PackageBody, throws below.
            if (ChildrenMap == null)
            {
                ChildrenMap = new Dictionary<OracleDDEXObjectTypes, OracleDDEXObjectTypes>();
                ChildrenMap.Add(OracleDDEXObjectTypes.Function, OracleDDEXObjectTypes.FunctionParameter);
                ChildrenMap.Add(OracleDDEXObjectTypes.Procedure, OracleDDEXObjectTypes.ProcedureParameter);
                ChildrenMap.Add(OracleDDEXObjectTypes.PackageFunction, OracleDDEXObjectTypes.PackageMethodParameter);
                ChildrenMap.Add(OracleDDEXObjectTypes.PackageProcedure, OracleDDEXObjectTypes.PackageMethodParameter);
            }
            if (ChildrenMap.ContainsKey(objectType))
            {
                return ChildrenMap[objectType];
            }
            else
            {
                throw new ArgumentException("Invalid parent type for code object.");
            }
        }

        /// <summary>
        /// Mapper for the restrictions to be used when fetching an object's parameters
        /// based on its type, functions/procedures or package functions/procedures
        /// </summary>
        /// <param name="runParams"></param>
        /// <returns></returns>
        private OracleDDEXRestriction[] GetRestrictions(RunCodeObjectRequestParams runParams)
        {
            // The factories are filled into a local first and only assigned to the field once all
            // four entries are in, so the field is either null or complete.
            if (restrictionsMapper == null)
            {
                Dictionary<OracleDDEXObjectTypes, Func<RunCodeObjectRequestParams, List<OracleDDEXRestriction>>> restrictionsMapper = new Dictionary<OracleDDEXObjectTypes, Func<RunCodeObjectRequestParams, List<OracleDDEXRestriction>>>();
                restrictionsMapper.Add(OracleDDEXObjectTypes.Function, (param) =>
                {
                    return new List<OracleDDEXRestriction>() {
                        new OracleDDEXRestriction(OracleDDEXRestrictionType.Schema, param.SchemaName),
                        new OracleDDEXRestriction(OracleDDEXRestrictionType.Name, param.ObjectName)
                    };

                });
                restrictionsMapper.Add(OracleDDEXObjectTypes.Procedure, (param) =>
                {
                    return new List<OracleDDEXRestriction>() {
                        new OracleDDEXRestriction(OracleDDEXRestrictionType.Schema, param.SchemaName),
                        new OracleDDEXRestriction(OracleDDEXRestrictionType.Name, param.ObjectName)
                    };
                });
                // Package methods add the package name and MethodId as an integer restriction to
                // schema and name, so the lookup is narrowed beyond the name alone.
                restrictionsMapper.Add(OracleDDEXObjectTypes.PackageFunction, (param) =>
                {
                    return new List<OracleDDEXRestriction>() {
                        new OracleDDEXRestriction(OracleDDEXRestrictionType.Schema, param.SchemaName),
                        new OracleDDEXRestriction(OracleDDEXRestrictionType.ParentName, param.ParentName),
                        new OracleDDEXRestriction(OracleDDEXRestrictionType.Integer, param.MethodId),
                        new OracleDDEXRestriction(OracleDDEXRestrictionType.Name, param.ObjectName)
                    };
                });
                restrictionsMapper.Add(OracleDDEXObjectTypes.PackageProcedure, (param) =>
                {
                    return new List<OracleDDEXRestriction>() {
                        new OracleDDEXRestriction(OracleDDEXRestrictionType.Schema, param.SchemaName),
                        new OracleDDEXRestriction(OracleDDEXRestrictionType.ParentName, param.ParentName),
                        new OracleDDEXRestriction(OracleDDEXRestrictionType.Integer, param.MethodId),
                        new OracleDDEXRestriction(OracleDDEXRestrictionType.Name, param.ObjectName)
                    };
                });
                this.restrictionsMapper = restrictionsMapper;
            }
            
            // Each call invokes the factory anew, so the returned array is fresh and built from
            // the current request's values.
            if (restrictionsMapper.ContainsKey(runParams.ObjectType))
            {
                return restrictionsMapper[runParams.ObjectType].Invoke(runParams).ToArray();
            }
            else
            {
                // In the run path this is not reached for unmapped types, because GetChildrenType
                // has already thrown for them.
                return null;
            }

        }


        /// <summary>
        /// Event handler to handle the disconnection event.
        /// Only takes care of cancelling the currently executing database process 
        /// as part of running the procedure, if any.
        /// </summary>
        /// <param name="connInfo"></param>
        /// <param name="ownerUri"></param>
        /// <param name="connectionUsagetype"></param>
        /// <param name="sqlplusDisconnect"></param>
        /// <returns></returns>
        private async Task<List<Task>> ConnectionDisconnectingHandlerAsync(ConnectionProperties connInfo, string ownerUri, string connectionUsagetype, bool sqlplusDisconnect)
        {
            // Check if there is a script execution in progress or the scriptExecutionQueue
            // contains the active scriptExecution for this connection/connection Uri
            Logger.Log("Cancelling script execution for file - Start");
            // Cancellation is started synchronously; Cancel does not wait for running statements
            // to stop.
            Cancel(ownerUri);
            // Awaits an already completed task, so the method suspends nowhere and runs to the end
            // synchronously.
            await Task.CompletedTask;
            Logger.Log("Cancelling script execution for file - Done");


            // Returns the tasks still registered under ownerUri in m_dataExplorerTasksInProgress,
            // read under tasksInProgressLockObj.
            return Utils.GetTasksInProgress(m_dataExplorerTasksInProgress, ownerUri, tasksInProgressLockObj);
        }

        public void Cancel(string ownerURI)
        {
            // a debug run waiting for its start signal is released and cancelled
            if (m_debugSessions.TryRemove(ownerURI, out DebugSessionProps debugSession))
            {
                // The token is cancelled before the start signal is set, so a run woken by the
                // signal already sees the cancellation.
                debugSession.CancelTokenSource.Cancel();
                debugSession.BlockExecutionStartSignal.Set();
            }
            // the running explorer statements share one token: cancel them and take a fresh one
            if (m_dataExplorerTasksInProgress.ContainsKey(ownerURI))
            {
                // Interlocked.Exchange returns the old source, which is cancelled only after the
                // new one is in the field, so no new statement can pick up the cancelled source.
                System.Threading.Interlocked.Exchange(ref QueryCancelTokenSrc, new System.Threading.CancellationTokenSource()).Cancel();
            }
        }

        /// <summary>
        /// Launches a background task to fetch the properties of a passed in code object.
        /// Background continuation fetches the properties using database connection and sends 
        /// them to the client.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="showObjectDataParams"></param>
        /// <returns></returns>
        private async Task<DataExplorerFetchBasicObjectPropertiesResponse> ShowObjectDataRequestProcessorAsync(IContext<DataExplorerFetchBasicObjectPropertiesResponse> context, DataExplorerBasicObjectPropertiesParams showObjectDataParams)
        {
            try
            {
                // Validation failures are caught below and sent to the client through the context
                // instead of propagating.
                Validator.IsParamNotNull(nameof(showObjectDataParams), showObjectDataParams);
                Validator.IsParamNotNull(nameof(context), context);

                Logger.Log("Show object data processing - Start");
                // Returns right after the background task is queued; "Done" here means launched,
                // not finished.
                StartShowObjectDataRequestProcessor(context, showObjectDataParams);
                Logger.Log("Show object data processing - Done");
            }
            catch (Exception e)
            {
                Logger.Log("Show object data processing - Failed");
                Logger.Log(e);
                await context.SendExceptionAsync(e);
            }
            // Always returns null; results reach the client from the background continuation, and
            // this method itself only reports launch or validation failures.
            return null;
        }

        /// <summary>
        /// Launches a background task to execute the rest of the ShowObjectDataRequestProcessor function.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="fetchParams"></param>
        private void StartShowObjectDataRequestProcessor(IContext<DataExplorerFetchBasicObjectPropertiesResponse> context, DataExplorerBasicObjectPropertiesParams fetchParams)
        {
            // The work runs on the thread pool through DataExplorerRequestProcessor with the
            // connection URI and context; the task is then given a continuation that removes it
            // from the tasks-in-progress map and is registered under the connection URI, so Cancel
            // and the disconnect handler can find it.
            Task taskWithContinuation = Task.Run(() =>
            {
                DataExplorerRequestProcessor(async () =>
                {
                    // Only this continuation fetches and sends the properties; any failure inside
                    // it is handled by DataExplorerRequestProcessor with the given context.
                    await ShowObjectDataRequestProcessorContinue(context, fetchParams);
                }, fetchParams.ConnectionUri, context);
            });

            // Adding a continuation to the task in case it throws an exception and ends before the continuation task has finished
            taskWithContinuation.ContinueWithUpdatingTasksInProgress(Utils.RemoveFromTasksInProgress, m_dataExplorerTasksInProgress, fetchParams.ConnectionUri, tasksInProgressLockObj, taskWithContinuation);

            // Adding the task to the tasksInProgress list for the connectionUri
            Utils.AddToTasksInProgress(m_dataExplorerTasksInProgress, fetchParams.ConnectionUri, taskWithContinuation, tasksInProgressLockObj);
        }
    }
}
