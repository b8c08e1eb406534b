/*
 * Runs SQL*Plus-style scripts and single queries for editor documents, and answers the client's
 * follow-up requests about those runs. Initialize registers every request and event handler on the
 * communication manager and stores it in HostingProviderService, which almost every handler later
 * uses to send events, so it must run first. Three concurrent maps hold the shared state: SQL*Plus
 * sessions keyed by owner URI, integrators keyed by a run id built from owner URI and ExecutionId,
 * and Queries managers keyed by owner URI and then ExecutionId. An execution request is answered
 * at once and then set up by SQLPlusScriptExecutionRequestProcessorContinue, which resolves a
 * connection, creates or updates the document's session, registers the run in the maps and starts
 * a background task tracked per owner URI. Later requests for data batches, user input, message
 * acknowledgements, validation, cancel, clear, dispose and saving results find their run through
 * those same keys.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Oracle.Management.Omo;
using Oracle.Tools.Shared.Stackparser;
using Oracle.VsDevTools.ManagedSqlPlus;
using ZalraNia.Contract;
using ZalraNia.Infrastructure;
using ZalraNia.Localization;
using ZalraNia.ManagedSqlPlus;
using ZalraNia.Scripting.Contracts;
using ZalraNia.Services.ConnectionManager;
using ZalraNia.Services.ConnectionManager.Contracts;
using ZalraNia.Services.DataExplorer;
using ZalraNia.Services.DataExplorer.Contracts;
using ZalraNia.Services.ScriptExecutionService.Contracts;
using ZalraNia.Services.Workspace;
using ZalraNia.Services.Workspace.Contracts;
using ZalraNia.Utilities;

namespace ZalraNia.Services.ScriptExecutionService
{
  /// <summary>
  /// Hosted service holding the per-document execution state. Every handler reads or writes the
  /// dictionaries below, and those handlers can run concurrently.
  /// </summary>
  internal class ScriptExecutionService : IHostedService
  {
    /// <summary>
    /// Outer key is the document owner URI and inner key is the ExecutionId, so one document can
    /// hold several executions at once. The Lazy wrapper creates the map on the first read of
    /// AllQueries.
    /// </summary>
    private Lazy<ConcurrentDictionary<string, ConcurrentDictionary<string, Queries>>> allQueries =
      new Lazy<ConcurrentDictionary<string, ConcurrentDictionary<string, Queries>>>(
        () => new ConcurrentDictionary<string, ConcurrentDictionary<string, Queries>>());

    /// <summary>
    /// Keyed by Utilities.GetUniqueRunId(ownerUri, executionId). Validation, cancel, clear and
    /// dispose use this map to find the integrator for one particular run.
    /// </summary>
    private Lazy<ConcurrentDictionary<string, OracleSQLPlusIntegrator>> allRuns =
      new Lazy<ConcurrentDictionary<string, OracleSQLPlusIntegrator>>(
        () => new ConcurrentDictionary<string, OracleSQLPlusIntegrator>());

    /// <summary>
    /// Keyed by owner URI alone, so each run of the same document reuses one session until a reset
    /// event or a bookmark or history run removes it.
    /// </summary>
    private Lazy<ConcurrentDictionary<string, OracleSQLPlusIntegrator>> sqlPlusSessions =
      new Lazy<ConcurrentDictionary<string, OracleSQLPlusIntegrator>>(
        () => new ConcurrentDictionary<string, OracleSQLPlusIntegrator>());

    /// <summary>
    /// Background run tasks for each owner URI. The lists are only touched through the
    /// Utilities.Utils helpers together with tasksInProgressLockObj.
    /// </summary>
    private ConcurrentDictionary<string, List<Task>> m_scriptExecutionTasksInProgress =
      new ConcurrentDictionary<string, List<Task>>();

    /// <summary>
    /// Lock shared by the add, remove and read helpers for m_scriptExecutionTasksInProgress, so a
    /// list is never changed while it is being snapshotted.
    /// </summary>
    private readonly object tasksInProgressLockObj = new object();

    private ConcurrentDictionary<string, ConcurrentDictionary<string, Queries>> AllQueries
      => allQueries.Value;

    private ConcurrentDictionary<string, OracleSQLPlusIntegrator> AllRuns
      => allRuns.Value;

    /// <summary>
    /// Set by Initialize. It stays null until then, and the handlers that send events through it
    /// depend on it.
    /// </summary>
    public ICommunicationManager HostingProviderService { get; private set; }


    private ConcurrentDictionary<string, OracleSQLPlusIntegrator> SqlPlusSessions => 
      this.sqlPlusSessions.Value;

    /// <summary>
    /// Wires the request handlers, which return responses, and the event listeners, which return
    /// none, then hooks into the workspace and connection services.
    /// </summary>
    public override void Initialize(ICommunicationManager hostingProvider)
    {
      this.HostingProviderService = hostingProvider;
      hostingProvider.AddRequestHandler(
        ScriptExecutionRequest.Type,
        new Func<IContext<ScriptExecutionResponse>, ScriptExecutionRequestParams,
          Task<ScriptExecutionResponse>>(this.ScriptExecutionRequestProcessorAsync), true);
      hostingProvider.AddRequestHandler(ScriptExecutionDataBatchRequest.Type,
        new Func<IContext<ScriptExecutionDataBatchResponse>, ScriptExecutionDataBatchRequestParams,
          Task<ScriptExecutionDataBatchResponse>>(this.ScriptExecutionDataBatchRequestProcessorAsync), true);
      hostingProvider.AddRequestHandler(ScriptExecutionCancelRequest.Type,
        new Func<IContext<ScriptExecutionCancelResponse>, ScriptExecutionCancelRequestParams,
          Task<ScriptExecutionCancelResponse>>(this.ScriptExecutionCancelRequestProcessorAsync), true);
      hostingProvider.AddRequestHandler(ConsumeUserInputRequest.Type,
        new Func<IContext<ConsumeUserInputResponse>, UserInputParams,
          Task<ConsumeUserInputResponse>>(this.ScriptExecutionConsumeUserInputRequestProcessorAsync), true);
      hostingProvider.AddRequestHandler(ScriptExecutionAcknowledgeMessageRequest.Type,
        new Func<IContext<ScriptExecutionAcknowledgeMessageResponse>,
          ScriptExecutionAcknowledgeMessageRequestParams,
          Task<ScriptExecutionAcknowledgeMessageResponse>>(this.ScriptExecutionAcknowledgeMessageProcessorAsync), true);
      // Dispose, clear and reset arrive as events. Their handlers return a plain Task and send
      // nothing back to the client.
      hostingProvider.AddEventListenerHandler(ScriptExecutionDisposeRequest.Type,
        new Func<IContext, ScriptExecutionDisposeEventParams, Task>(this.ScriptExecutionDisposeEventProcessorAsync),
        true);
      hostingProvider.AddEventListenerHandler(ScriptExecutionClearRequest.Type,
        new Func<IContext, ScriptExecutionClearEventParams, Task>(this.ScriptExecutionClearEventProcessorAsync),
        true);
      hostingProvider.AddEventListenerHandler(ScriptExecutionResetEvent.Type, 
        new Func<IContext, ScriptExecutionResetEventParams, Task>(this.ScriptExecutionResetEventProcessorAsync),
        true);
      // When the workspace service cannot be found, only a warning is logged and configuration
      // changes will not reach ConfigurationChangedNotificationProcessorAsync.
      WorkspaceService service =
        Factory.GetServiceRegistry().GetService<WorkspaceService>();
      if (service != null)
        service.RegisterConfigChangeCallback(
          new WorkspaceService.WorkSpaceConfigChangeCallbackDelegate(this
            .ConfigurationChangedNotificationProcessorAsync));
      else
        Logger.Warning(
          "Could not find workspace service to register Config change callback");
      // Lets the connection service call ConnectionDisconnectingHandlerAsync before it disconnects
      // a document, so running scripts are cancelled and their tasks can be awaited.
      LanguageServerHost.Instance.ServiceRegistry
        .GetService<ConnectionServiceProvider>()
        .RegisterOnDisconnectingTask(
          new Func<ConnectionProperties, string, string, bool, Task<List<Task>>>(this
            .ConnectionDisconnectingHandlerAsync));
      hostingProvider.AddRequestHandler(SaveQueryResultRequest.Type,
        new Func<IContext<SaveQueryResultResponse>, SaveQueryResultRequestParams,
          Task<SaveQueryResultResponse>>(this.SaveQueryResultRequestProcessorAsync), true);
      hostingProvider.AddRequestHandler(SaveQueryResultCancelRequest.Type,
        new Func<IContext<SaveQueryResultCancelResponse>, SaveQueryResultCancelRequestParams,
          Task<SaveQueryResultCancelResponse>>(this.SaveQueryResultCancelRequestProcessorAsync), true);
      hostingProvider.AddRequestHandler(QueryHistoryRunObjectRequest.Type,
        new Func<IContext<RunHistoryObjectResponse>, RunHistoryObjectParams,
          Task<RunHistoryObjectResponse>>(this.RunHistoryObjectProcessor), true);
      hostingProvider.AddRequestHandler(QueryBookmarkRequest.Type,
        new Func<IContext<BookmarkQueryResponse>, BookmarkQueryParams,
          Task<BookmarkQueryResponse>>(this.BookmarkQueryProcessor), true);
      hostingProvider.AddRequestHandler(DetectConnectAsStartSQLRequest.Type,
        new Func<IContext<DetectConnectAsStartSQLResponse>, DetectConnectAsStartSQLParams,
          Task<DetectConnectAsStartSQLResponse>>(this.DetectConnectAsStartSQL), true);
      hostingProvider.AddRequestHandler(RunBookmarkQueryRequest.Type,
        new Func<IContext<RunBookmarkQueryResponse>, RunBookmarkQueryParams,
          Task<RunBookmarkQueryResponse>>(this.RunBookmarkQueryProcessor), true);
      hostingProvider.AddRequestHandler(ValidationRequest.Type,
        new Func<IContext<ValidationRequestResponse>, ValidationRequestRequestParams,
          Task<ValidationRequestResponse>>(this.ValidationRequestProcessorAsync), true);
    }

    /// <summary>
    /// Completes the pending task that waits for the client to acknowledge a message. The task is
    /// found in the run's Queries by MessageId and finished with false.
    /// </summary>
    private async Task<ScriptExecutionAcknowledgeMessageResponse> ScriptExecutionAcknowledgeMessageProcessorAsync(
      IContext<ScriptExecutionAcknowledgeMessageResponse> context, ScriptExecutionAcknowledgeMessageRequestParams userInputArgs)
    {
      try
      {
        Logger.Log(string.Format("Handling message acknowledgement, OwnerUri-{0}", (object)userInputArgs.OwnerUri) + " ExecutionId-" + userInputArgs.ExecutionId + "-" + userInputArgs.MessageId);
        // Both lookups must succeed. An unknown owner URI, ExecutionId or MessageId is ignored
        // without sending an error.
        if (AllQueries.TryGetValue(userInputArgs.OwnerUri, out var oQueries) && oQueries.TryGetValue(userInputArgs.ExecutionId, out var oQuery))
        {
          var oTask = oQuery.GetPendingOracleTask(userInputArgs.MessageId);
          if (oTask != null)
          {
            oTask.FinishTask(false);
          }
        }
      }
      catch (Exception e)
      {
        Logger.Log(e);
        // Failures reach the client as an exception. The method still logs completion and returns
        // null on every path, and no result is sent on success.
        await context.SendExceptionAsync(e);
      }

      Logger.Log("Message acknowledged MessageId=" + userInputArgs.MessageId + " processed.");
      return null;
    }

    /// <summary>
    /// Runs a bookmarked query as an inline script. The bookmark source makes the run remove the
    /// document's connections and session when it finishes.
    /// </summary>
    private async Task<RunBookmarkQueryResponse> RunBookmarkQueryProcessor(
      IContext<RunBookmarkQueryResponse> context, RunBookmarkQueryParams args)
    {
      // The empty response goes out before execution starts, so the client is not kept waiting.
      // Progress and results arrive later as events.
      await context.SendResultAsync(new RunBookmarkQueryResponse());
      var executeParams = new ScriptExecutionRequestParams();
      // With ParseInlineScript set, the run uses InlineScript as it is and never reads the
      // document content through GetContent.
      executeParams.ParseInlineScript = true;
      executeParams.InlineScript = args.SqlQuery;
      executeParams.OwnerUri = args.OwnerUri;
      executeParams.ExecutionId = args.ExecutionId;
      await SQLPlusScriptExecutionRequestProcessorContinue(executeParams, ScriptExecutionRequestSource.Bookmark, args.ExecuteWithoutConnection, args.bookMarkFolderName, args.bookMarkItemName);
      return null;
    }
    /// <summary>
    /// Tells the client whether a script starts with a CONNECT command. A throwaway integrator that
    /// has no connection parses the script, and nothing is stored in the shared maps.
    /// </summary>
    private async Task<DetectConnectAsStartSQLResponse> DetectConnectAsStartSQL(
      IContext<DetectConnectAsStartSQLResponse> context, DetectConnectAsStartSQLParams args)
    {
      ScriptExecutionRequestParams executeParams = new ScriptExecutionRequestParams();
      // The integrator and Queries built here stay local. The fixed ExecutionId therefore never
      // has to match an entry in AllRuns or AllQueries.
      executeParams.ExecutionId = "BookmarkQueryConnectFirst";
      executeParams.OwnerUri = args.OwnerUri;
      try
      {
        OracleSQLPlusIntegrator integrator = new OracleSQLPlusIntegrator(HostingProviderService, executeParams);
        Queries oraQueriesDataManager = new Queries(executeParams, HostingProviderService);
        var providerType = OracleDBProviderType.EF;
        DbProvider dbProviderForConnection = ConnectionServiceProvider.GetProvider(providerType);
        ScriptPathResolvedAttributes sourceFilepathAttributes =
          PathUtils.SimplifyFileURItoPath(executeParams.OwnerUri);
        // The session's working directory is the folder that holds the document's local file.
        string workingDirectory = Path.GetDirectoryName(sourceFilepathAttributes.LocalFilePath);
        // Null connection, TNS admin and wallet, with the executeWithoutConnection argument true,
        // because the session only has to parse text here.
        integrator.InitializeSQLPlusSession(null, dbProviderForConnection, null, null, oraQueriesDataManager, workingDirectory,
          sourceFilepathAttributes.LocalFilePath, true);
        var commands = integrator.FetchParsedQueries(args.Script, ScriptSourceType.Text);
        // When commands is null, commands?.Count is null and null > 0 is false, so a null or empty
        // parse gives false without an exception.
        bool bConnect = commands?.Count > 0 && commands[0].StmtId == OracleSQLPlusStmtSubType.G_S_CONNECT;
        DetectConnectAsStartSQLResponse resp = new DetectConnectAsStartSQLResponse(bConnect);
        await context.SendResultAsync(resp);
        return null;
      }
      catch (Exception e)
      {
        Logger.Log(e);
        await context.SendExceptionAsync(e);
        return null;
      }
    }
    /// <summary>
    /// Parses the selected part of a document into separate SQL statements for a bookmark. It uses
    /// a connection taken from the connection service and closes that connection in finally.
    /// </summary>
    private async Task<BookmarkQueryResponse> BookmarkQueryProcessor(
      IContext<BookmarkQueryResponse> context, BookmarkQueryParams args)
    {
      ConnectionServiceProvider connectionService = LanguageServerHost.Instance.ServiceRegistry.GetService<ConnectionServiceProvider>();
      ScriptExecutionRequestParams executeParams = new ScriptExecutionRequestParams();
      executeParams.OwnerUri = args.OwnerUri;
      executeParams.Selection = args.Selection;
      executeParams.ExecutionMode = ScriptExecutionMode.Selection;
      // Fixed ExecutionId. Like the integrator built here, it is never registered in the shared
      // maps.
      executeParams.ExecutionId = "BookmarkQuery";
      DbConnection dummyConnection = null;

      try
      {
        string uniqueRunId = Utilities.Utilities.GetUniqueRunId(executeParams.OwnerUri, executeParams.ExecutionId);
        OracleSQLPlusIntegrator integrator = new OracleSQLPlusIntegrator(HostingProviderService, executeParams);
        Queries oraQueriesDataManager = new Queries(executeParams, HostingProviderService);
        var providerType = OracleDBProviderType.EF;
        DbProvider dbProviderForConnection = ConnectionServiceProvider.GetProvider(providerType);
        dummyConnection = connectionService.GetConnection();
        ScriptPathResolvedAttributes sourceFilepathAttributes =
            PathUtils.SimplifyFileURItoPath(executeParams.OwnerUri);
        string workingDirectory = Path.GetDirectoryName(sourceFilepathAttributes.LocalFilePath);
        // TNS admin and wallet locations come from the fetched connection. A null connection would
        // throw here and be reported by the catch.
        integrator.InitializeSQLPlusSession(dummyConnection, dbProviderForConnection, dummyConnection.TNSAdminLocation(dbProviderForConnection), dummyConnection.WalletLocation(dbProviderForConnection), oraQueriesDataManager, workingDirectory,
              sourceFilepathAttributes.LocalFilePath, true);
        (string, int, OracleSQLPlusISQLCommand) contentAndTerminalLine = integrator.GetContent(executeParams);
        List<OracleSQLPlusISQLCommand> commands = integrator.FetchParsedQueries(contentAndTerminalLine.Item1, ScriptSourceType.Text);
        bool isConnectAsStartSQL = commands?.Count > 0 && commands[0].StmtId == OracleSQLPlusStmtSubType.G_S_CONNECT;
        // TrimEnd removes any trailing run of newline characters, so "select 1 from dual;\r\n"
        // becomes "select 1 from dual;" while inner line breaks stay.
        List<string> sqls = commands == null || commands.Count == 0 ? null : commands.Select(p => p.Sql.TrimEnd(Environment.NewLine.ToCharArray())).ToList();
        // A parse with no statements gives null sqls, and then the three-argument response form is
        // used with its second argument set to true.
        BookmarkQueryResponse resp = sqls != null ? new BookmarkQueryResponse(sqls) : new BookmarkQueryResponse(sqls, true, isConnectAsStartSQL);
        await context.SendResultAsync(resp);
        return null;
      }
      catch (Exception e)
      {
        Logger.Log(e);
        // The exception is sent and waited for before null is returned.
        context.SendExceptionAsync(e).Wait();
        return null;
      }
      finally
      {
        // Only a connection that is still open is closed. A failed or never-opened connection is
        // left as it is.
        if (dummyConnection != null && (dummyConnection.State == ConnectionState.Open))
        {
          dummyConnection.Close();
        }
      }
    }

    /// <summary>
    /// Answers at once, then starts the history run on the thread pool. The awaited Task.Run wraps
    /// an async void call, so it finishes once that call reaches its first await and not when the
    /// run ends.
    /// </summary>
    private async Task<RunHistoryObjectResponse> RunHistoryObjectProcessor(
      IContext<RunHistoryObjectResponse> context, RunHistoryObjectParams args)
    {
      await context.SendResultAsync(new RunHistoryObjectResponse());
      await Task.Run(() => { RunHistoryObjectProcessorContinue(context, args); }).ContinueWithOnFaulted(null);
      return null;
    }

    /// <summary>
    /// Builds inline-script parameters from the history entry. As an async void method its
    /// completion cannot be awaited, and errors are turned into events inside
    /// SQLPlusScriptExecutionRequestProcessorContinue.
    /// </summary>
    private async void RunHistoryObjectProcessorContinue(IContext<RunHistoryObjectResponse> context,
      RunHistoryObjectParams args)
    {
      ScriptExecutionRequestParams executeParams = new ScriptExecutionRequestParams();
      executeParams.OwnerUri = args.OwnerUri;
      executeParams.ExecutionId = args.ExecutionId;
      // Unlike the other entry points, a history run also passes along the connection URI it was
      // recorded with.
      executeParams.ConnectionUri = args.ConnectionUri;
      executeParams.ParseInlineScript = true;
      executeParams.InlineScript = args.SqlQuery;
      // The History source means connections and the session for the document are removed after
      // the run.
      await SQLPlusScriptExecutionRequestProcessorContinue(executeParams, ScriptExecutionRequestSource.History);
    }
    /// <summary>
    /// Checks one substitution variable value against its declared data type, but only while a run
    /// for that owner URI and ExecutionId exists. A response is always sent, and any exception
    /// becomes IsValid false with the exception text.
    /// </summary>
    private async Task<ValidationRequestResponse> 
      ValidationRequestProcessorAsync(        
      IContext<ValidationRequestResponse> context, ValidationRequestRequestParams validationRequestRequestParams)
    {
      var response = ValidationRequest.CreateResponse(validationRequestRequestParams);
      bool isValid = false;
      string message = string.Empty;
      try
      {
        Logger.Log($"Handling Validation of User input request, OwnerUri-{validationRequestRequestParams.OwnerUri}");
        // Throws ArgumentNullException for missing parts, which the catch below turns into the
        // response message.
        Validate(validationRequestRequestParams);
        InputVariable field = validationRequestRequestParams.Variable;
        string uniqueRunId = Utilities.Utilities.GetUniqueRunId(validationRequestRequestParams.OwnerUri, validationRequestRequestParams.ExecutionId);
        // The integrator only shows that the run exists. The check itself does not use it.
        AllRuns.TryGetValue(uniqueRunId, out var integrator);
        if(integrator != null)
        {
          // Validate receives the raw value, the .NET type mapped from DataType and DataType
          // itself, and returns a pair of validity and message.
          Tuple<bool, string> validation = OracleSQLPlusSubstitutionVariable.Validate(field.Value, OracleSQLPlusSubstitutionVariable.GetDotNetType(field.DataType), field.DataType);
          (isValid, message) = (validation.Item1, validation.Item2);
        }
        else
        {
          // No registered run means no check can be done, so the answer is invalid and names the
          // owner URI.
          isValid = false;
          message = $"Script is not running {validationRequestRequestParams.OwnerUri} ";          
        }
      }
      catch (Exception e)
      {
        isValid = false;
        message = e.Message;
        Logger.Log(e);
      }
      response.IsValid = isValid;
      response.Message = message;
      await context.SendResultAsync(response);
      return null;
    }
    /// <summary>
    /// Checks the request in order and throws at the first missing item: request, OwnerUri,
    /// ExecutionId, Variable, then Variable.Name.
    /// </summary>
    private void Validate(ValidationRequestRequestParams validationRequestRequestParams)
    {
      if(validationRequestRequestParams == null)
      {
        throw new ArgumentNullException(string.Format(LocalizedResources.ValidationEntityCannotBeNull, LocalizedResources.Request));        
      }
      if (string.IsNullOrEmpty(validationRequestRequestParams.OwnerUri))
      {
        throw new ArgumentNullException(string.Format(LocalizedResources.ValidationEntityCannotBeNull, LocalizedResources.Request));        
      }
      if (string.IsNullOrEmpty(validationRequestRequestParams.ExecutionId))
      {
        throw new ArgumentNullException(string.Format(LocalizedResources.ValidationEntityCannotBeNull, "ExecutionId"));        
      }
      if (validationRequestRequestParams.Variable == null)
      {
        throw new ArgumentNullException(string.Format(LocalizedResources.ValidationEntityCannotBeNull, "Variable"));        
      }
      if (string.IsNullOrEmpty(validationRequestRequestParams.Variable.Name))
      {
        throw new ArgumentNullException(string.Format(LocalizedResources.ValidationEntityCannotBeNull, "Name"));        
      }
    }

    /// <summary>
    /// Delivers the user's answer to a run that is waiting for input. The run's Queries must
    /// contain QueryId, or else an error response naming QueryNotFound is sent.
    /// </summary>
    private async Task<ConsumeUserInputResponse> ScriptExecutionConsumeUserInputRequestProcessorAsync(
      IContext<ConsumeUserInputResponse> context, UserInputParams userInputArgs)
    {
      try
      {
        Logger.Log($"Handling Process User input request, OwnerUri-{userInputArgs.OwnerUri}");

        if (!AllQueries.TryGetValue(userInputArgs.OwnerUri, out var oQueries) || !oQueries.TryGetValue(userInputArgs.ExecutionId, out var oQuery) || !oQuery.ContainsQuery(userInputArgs.QueryId))
        {
          await context.SendResultAsync(new ConsumeUserInputResponse
          {
            MessageType = ConsumeUserInputResponseMessageType.Error,
            Message = LocalizedResources.QueryNotFound
          });
        }
        else
        {
          // The as cast yields null when there is no pending task or it is not a user-input task.
          // No task is resumed then, but Success is still sent.
          OracleWaitForUserInputTask oOracleTask = oQuery.GetPendingOracleTask(userInputArgs.QueryId) as OracleWaitForUserInputTask;
          // For RunCodeObject the entered values are copied into the query's bind variables before
          // the task is resumed. Other operations resume it with the input parameters alone.
          if (userInputArgs.OperationName == OperationName.RunCodeObject)
          {
            if (oOracleTask != null)
            {
              Dictionary<string, BindVariable> oBindVars = oOracleTask.Query.QueryInfo.BindVariables;
              foreach (InputVariable field in userInputArgs.inputVariables)
              {
                // The indexer throws KeyNotFoundException when an input name is not among the bind
                // variables. The catch below then sends it as an exception.
                oBindVars[field.Name].Value = field.Value;
                oBindVars[field.Name].UseDefaultValueForBinding = field.UseDefaultValueForBinding;
                oBindVars[field.Name].UseNullValueForBinding = field.UseNullValueForBinding;
              }
              // Resumes only after every variable has been copied, so the waiting task sees the
              // full set.
              oOracleTask.HandlerToFinishWaitingTask(userInputArgs);
            }
          }
          else if (oOracleTask != null)
            oOracleTask.HandlerToFinishWaitingTask(userInputArgs);
          await context.SendResultAsync(new ConsumeUserInputResponse
          {
            MessageType = ConsumeUserInputResponseMessageType.Success,
            Message = string.Empty
          });
        }
      }
      catch (Exception e)
      {
        Logger.Log(e);
        await context.SendExceptionAsync(e);
      }

      Logger.Log("Process User input request processed.");
      return null;
    }
    
    /// <summary>
    /// Called by the connection service before it disconnects. For an ordinary disconnect it
    /// cancels the document's runs and returns the owner URI's tasks in progress. For a disconnect
    /// started by SQL*Plus it cancels nothing and returns null.
    /// </summary>
    private async Task<List<Task>> ConnectionDisconnectingHandlerAsync(
      ConnectionProperties connInfo, string ownerUri, string connectionUsagetype, bool sqlplusDisconnect)
    {
      List<Task> pendingTasksForOwnerUri = null;
      if (!sqlplusDisconnect)
      {
        Logger.Log(string.Format("Cancelling script execution for file '{0}'", ownerUri));
        CancelQueryExecution(ownerUri);
        await Task.CompletedTask;
        Logger.Log(string.Format("Cancelling of script execution for file '{0}' done", ownerUri));
        // The list is read under tasksInProgressLockObj, so the caller gets a consistent view of
        // the tasks still running for the document.
        pendingTasksForOwnerUri =
          Utilities.Utils.GetTasksInProgress(this.m_scriptExecutionTasksInProgress, ownerUri,
            this.tasksInProgressLockObj);
      }
      return pendingTasksForOwnerUri;
    }

    /// <summary>
    /// Validates the request, answers with an empty response and then sets up the run. When
    /// validation fails, an exception is sent instead of a response.
    /// </summary>
    private async Task<ScriptExecutionResponse> ScriptExecutionRequestProcessorAsync(
      IContext<ScriptExecutionResponse> context, ScriptExecutionRequestParams executeParams)
    {
      try
      {
        ValidateParameters(context, executeParams);
        Logger.Log(string.Format("Executing script, OwnerUri-{0}, ExecutionMode-{1}, Selection-{2} ExecutionId-{3} ",
          executeParams.OwnerUri, executeParams.ExecutionMode,
          executeParams.Selection != null ? executeParams.Selection.ToString() : (string) null,
          executeParams.ExecutionId));
        // The response confirms only that the request was accepted. Execution progress, messages
        // and completion come as events.
        await context.SendResultAsync(new ScriptExecutionResponse());
        await SQLPlusScriptExecutionRequestProcessorContinue(executeParams,
          ScriptExecutionRequestSource.ScriptExecution);
      }
      catch (Exception e)
      {
        Logger.Log(e);
        await context.SendExceptionAsync(e);
      }

      Logger.Log("Script execution request processed.");
      return null;
    }

    /// <summary>
    /// Sets up and starts a SQL*Plus run for a document. It resolves a connection and paths,
    /// creates or updates the document's session, registers the run so other requests can find it,
    /// and starts the work on the thread pool. It returns once the task is scheduled. Errors during
    /// setup become message and finished events.
    /// </summary>
    public async Task SQLPlusScriptExecutionRequestProcessorContinue(ScriptExecutionRequestParams executeParams, ScriptExecutionRequestSource requestSource, bool executeWithoutConnection = false, string bookMarkFolderName = null, string bookmarkItemName = null)
    {
      OracleSQLPlusISQLCommand cmd = null;
      // Only plain script execution keeps the connection and session afterwards. Bookmark and
      // history runs tear them down when they end.
      bool bRemoveConnectionsAfterExecute = requestSource != ScriptExecutionRequestSource.ScriptExecution;
      ConnectionServiceProvider connectionService =
        LanguageServerHost.Instance.ServiceRegistry
          .GetService<ConnectionServiceProvider>();
      DbConnection connection = null;
      OracleSQLPlusIntegrator integrator = null;
      // Key for AllRuns, combining owner URI and ExecutionId, which is the same key later requests
      // rebuild.
      string runIdentiferFormat =
        Utilities.Utilities.GetUniqueRunId(executeParams.OwnerUri, executeParams.ExecutionId);
      
      var scriptExecutionStartedEventParams = new ScriptExecutionStartedEventParams
      {
        OwnerUri = executeParams.OwnerUri,
        ExecutionId = executeParams.ExecutionId
      };
      var finishedEventParams = new ScriptExecutionFinishedEventParams
      {
        OwnerUri = executeParams.OwnerUri,
        ExecutionId = executeParams.ExecutionId,
        MessageType = MessageType.Message,
        Message = string.Empty,
        DebugSessionId = null,
        DebugConnectionCreated = false
      };
      try
      {
        // The started event goes out before any work, so every later error or finished event
        // follows it.
        await HostingProviderService.SendEventToChannelAsync(ScriptExecutionStartedEvent.Event,
          scriptExecutionStartedEventParams);
        var providerType = OracleDBProviderType.EF;
        DbProvider dbProviderForConnection = ConnectionServiceProvider.GetProvider(providerType);
        
        
        OracleConnectionInfoStorage info;
        // Takes the document's "Default" connection when one exists. Otherwise connection stays
        // null and the run goes on without one.
        if (connectionService.TryFindConnection(executeParams.OwnerUri, out info))
          info.GetAConnectionBasedOnType("Default", out connection);

        // Reuses the document's existing session when there is one, so its session state carries
        // over between runs.
        bool alreadyContainsIntegrator = SqlPlusSessions.TryGetValue(executeParams.OwnerUri, out integrator);
        // A connection that exists but is not open is dropped. ValidateConnection also closes the
        // session's connection or marks the document as disconnected.
        if(!ValidateConnection(connection, integrator, connectionService, executeParams.OwnerUri))
        {
          connection = null;
        }

        string pathTNSAdmin;
        string pathWallet;
        // Paths come from the live connection when there is one, and from the server configuration
        // otherwise.
        if (connection != null)
        {
          pathTNSAdmin = connection.TNSAdminLocation(dbProviderForConnection);
          pathWallet = connection.WalletLocation(dbProviderForConnection);
        }
        else
        {
          pathTNSAdmin = ZalraNia.Contract.ServerConfig.Instance.Connection.ConfigFilesLocation;
          pathWallet = ZalraNia.Contract.ServerConfig.Instance.Connection.WalletFileLocation;
        }
        Queries queriesTemp = null;
        // New session: it gets the header for bookmarked runs and the connect and disconnect
        // callbacks, and is stored under the owner URI for later runs.
        if (!alreadyContainsIntegrator)
        {
          integrator = new OracleSQLPlusIntegrator(HostingProviderService, executeParams);
          queriesTemp = new Queries(executeParams, HostingProviderService);
          WorkspaceService workspace = LanguageServerHost.Instance.ServiceRegistry.GetService<WorkspaceService>();
          string workingDirectory = null;
          ScriptPathResolvedAttributes sourceFilepathAttributes = PathUtils.SimplifyFileURItoPath(executeParams.OwnerUri);
          workingDirectory = Path.GetDirectoryName(sourceFilepathAttributes.LocalFilePath);
          string scriptExecutionHeader = MakeScriptExecutionHeaderMessage(bookMarkFolderName, bookmarkItemName);
          integrator.InitializeSQLPlusSession(connection, dbProviderForConnection, pathTNSAdmin, pathWallet,
            queriesTemp, workingDirectory, sourceFilepathAttributes.LocalFilePath, executeWithoutConnection, scriptExecutionHeader, OnSqlPlusConnect, OnSqlPlusDisconnect);          
          SqlPlusSessions[executeParams.OwnerUri] = integrator;
        }
        else
        {
          // Existing session: each run still gets a fresh Queries, and the integrator takes the
          // current connection and paths.
          queriesTemp = new Queries(executeParams, HostingProviderService);
          integrator.Update(connection, executeParams, queriesTemp, pathTNSAdmin, pathWallet);
        }
        // Now that integrator is set, a closed connection makes the session close its own
        // connection instead of marking the document disconnected.
        ValidateConnection(connection, integrator, connectionService, executeParams.OwnerUri);
        // Registration happens before the task starts, so cancel, data, input and validation
        // requests that arrive during the run can find it.
        UpdateDataStructures(executeParams, runIdentiferFormat, integrator, queriesTemp);
        // Runs on the thread pool. Every path inside sends a finished event, whether the run
        // succeeds, has no content or fails.
        var runTask = Task.Run(async () =>
        {
          try
          {
            if (integrator.session.UilConn != null)
            {
              Logger.Log("Running selected statements...");
            }
            string content;
            // Inline scripts from bookmarks or history are used as they are. Otherwise the
            // document text or selection comes from GetContent.
            if (executeParams.ParseInlineScript)
            {
              content = executeParams.InlineScript;
            }
            else
            {
              // Offset added in front of the text. GetContent supplies the first value, and the
              // selection may add more.
              int startColumn = 0;
              (string, int, OracleSQLPlusISQLCommand) contentAndTerminalLine = integrator.GetContent(executeParams);
              (content, startColumn, cmd) = contentAndTerminalLine;

              if (executeParams.ExecutionMode == ScriptExecutionMode.Selection)
              {
                if (executeParams.Selection != null)
                {
                  // Only a selection that starts past the first column adds to the offset. With an
                  // offset of 0 and StartColumn 5 the offset becomes 5, while StartColumn 1 leaves
                  // it at 0.
                  if (executeParams.Selection.StartColumn > 1)
                  {
                    startColumn = startColumn + executeParams.Selection.StartColumn;
                  }
                }
              }

              if (startColumn > 0)
              {
                // Pads with spaces so the text starts at the offset. "select 1" (8 characters)
                // with offset 5 becomes 13 characters, five of them leading spaces.
                content = content.PadLeft(startColumn + content.Length);
              }
            }
            // Nothing to run: an error message naming the owner URI is sent, then the finished
            // event, and ExecuteScript is never called.
            if (string.IsNullOrEmpty(content))
            {
              ScriptExecutionMessageEventParams scriptMessageEvent = new ScriptExecutionMessageEventParams
              {
                OwnerUri = executeParams.OwnerUri,
                ExecutionId = executeParams.ExecutionId,
                Message = string.Format(LocalizedResources.NoQuerySelected, executeParams.OwnerUri),
                QueryType = QueryType.Error,
                MessageType = ScriptExecutionMessageType.Error,
                MessageId = Guid.NewGuid().ToString()
              };
              HostingProviderService.SendEventToChannelAsync(ScriptExecutionMessageEvent.Event,
                scriptMessageEvent).Wait();
              HostingProviderService.SendEventToChannelAsync(ScriptExecutionFinishedEvent.Event,
                finishedEventParams).Wait();
            }
            else
            {
              // ExecuteScript runs the whole script before the next line runs. Ordinary runs then
              // tell the connection service that the document's connection may have changed.
              integrator.ExecuteScript(content, requestSource);
              if (!bRemoveConnectionsAfterExecute)
              {
                await connectionService.OnUpdateConnection(executeParams.OwnerUri);
              }
              HostingProviderService.SendEventToChannelAsync(ScriptExecutionFinishedEvent.Event,
                finishedEventParams).Wait();
              await Task.CompletedTask;
            }
          }
          catch (Exception e)
          {
            // A failed run sends its error text, then the finished event, then checks the
            // connection again in case the failure left it closed.
            Logger.Log(e);
            ScriptExecutionMessageEventParams scriptMessageEvent = new ScriptExecutionMessageEventParams
            {
              OwnerUri = executeParams.OwnerUri,
              ExecutionId = executeParams.ExecutionId,
              Message = e.Message,
              QueryType = QueryType.Error,
              MessageType = ScriptExecutionMessageType.Error,
              MessageId = Guid.NewGuid().ToString()
            };
            HostingProviderService.SendEventToChannelAsync(ScriptExecutionMessageEvent.Event,
              scriptMessageEvent).Wait();
            HostingProviderService.SendEventToChannelAsync(ScriptExecutionFinishedEvent.Event,
              finishedEventParams).Wait();
              
            ValidateConnection(connection, integrator, connectionService, executeParams.OwnerUri);
          }
          finally
          {
            // For bookmark and history runs this teardown happens whether the run succeeded or
            // failed, so the next run starts with a new session.
            if (bRemoveConnectionsAfterExecute)
            {
              connectionService.RemoveConnectionsForDoc(executeParams.OwnerUri);
              SqlPlusSessions.TryRemove(executeParams.OwnerUri, out var _);
            }
          }
        });
        // When the task completes, the continuation removes it from the owner URI's list in
        // m_scriptExecutionTasksInProgress.
        runTask.ContinueWithUpdatingTasksInProgress(
          Utilities.Utils.RemoveFromTasksInProgress,
          m_scriptExecutionTasksInProgress, executeParams.OwnerUri,
          tasksInProgressLockObj, runTask);
        // Adds the task under the owner URI so the disconnecting handler can hand it to the
        // connection service to wait on.
        Utilities.Utils.AddToTasksInProgress(m_scriptExecutionTasksInProgress,
          executeParams.OwnerUri, runTask, tasksInProgressLockObj);
      }
      catch (Exception e)
      {
        // Setup failed before the task started. Bookmark and history runs still tear down, and the
        // client gets an error message and a finished event.
        Logger.Log(e);
        if(bRemoveConnectionsAfterExecute)
        {
          connectionService.RemoveConnectionsForDoc(executeParams.OwnerUri);
          SqlPlusSessions.TryRemove(executeParams.OwnerUri, out var _);
        }
        ScriptExecutionMessageEventParams scriptMessageEvent = new ScriptExecutionMessageEventParams
        {
          OwnerUri = executeParams.OwnerUri,
          ExecutionId = executeParams.ExecutionId,
          Message = e.Message,
          QueryType = QueryType.Error,
          MessageType = ScriptExecutionMessageType.Error,
          MessageId = Guid.NewGuid().ToString()
        };
        await HostingProviderService.SendEventToChannelAsync(ScriptExecutionMessageEvent.Event,
          scriptMessageEvent);          
        HostingProviderService.SendEventToChannelAsync(ScriptExecutionFinishedEvent.Event,
          finishedEventParams).Wait();
        ValidateConnection(connection, integrator, connectionService, executeParams.OwnerUri);
      }
    }

    /// <summary>
    /// Returns false only for a connection that exists but is not open, and returns true for null
    /// or open connections. For a closed one it closes the session's connection when there is an
    /// integrator, and otherwise marks the document's connection invalid.
    /// </summary>
    private bool ValidateConnection(DbConnection connection, OracleSQLPlusIntegrator integrator, ConnectionServiceProvider connectionService, string ownerUri)
    {
      bool bFoundConnectionIsNotOpen = false;
      if (connection != null && connection.State != ConnectionState.Open)
      {
        bFoundConnectionIsNotOpen = true;
        if(integrator != null)
        {
          integrator.session.CloseConnection();
        }
        else
        {
          connectionService.OnDbDisconnect(ownerUri, false);//marks the oracle connection as invalid
        }
      }
      return !bFoundConnectionIsNotOpen;
    }

    /// <summary>
    /// Passed to the session as its disconnect callback. It marks the document's connection invalid
    /// in the connection service.
    /// </summary>
    private void OnSqlPlusDisconnect(string ownerUri)
    {
      LanguageServerHost.Instance.ServiceRegistry.GetService<ConnectionServiceProvider>().OnDbDisconnect(ownerUri, false);
    }

    /// <summary>
    /// Passed to the session as its connect callback. It records a connection that the session
    /// opened with the connection service for the owner URI.
    /// </summary>
    private void OnSqlPlusConnect(DbConnection connection, string ownerUri, string connectionString, string tnsAdmin, string walletLocation, Dictionary<string, string> connectionInfo)
    {
      LanguageServerHost.Instance.ServiceRegistry.GetService<ConnectionServiceProvider>().OnDbConnect(connection, ownerUri, connectionString, tnsAdmin, walletLocation, connectionInfo, false);
    }

    /// <summary>
    /// A header is built only when both names are non-empty. For folder "Reports" and item
    /// "Monthly" it is the localized header filled with "Monthly" and "Reports" plus a newline.
    /// Otherwise it is null.
    /// </summary>
    private static string MakeScriptExecutionHeaderMessage(string bookMarkFolderName, string bookmarkItemName)
    {
      string scriptExecutionHeader = null;
      if (!string.IsNullOrEmpty(bookMarkFolderName) && !string.IsNullOrEmpty(bookmarkItemName))
      {
        scriptExecutionHeader = string.Format(LocalizedResources.MsgScriptExecutingHeader, bookmarkItemName, bookMarkFolderName) + Environment.NewLine;
      }
      return scriptExecutionHeader;
    }

    /// <summary>
    /// Makes the run findable. The integrator goes under the run id and the Queries under owner URI
    /// and ExecutionId, and a repeated ExecutionId replaces the earlier entries.
    /// </summary>
    private void UpdateDataStructures(ScriptExecutionRequestParams executeParams, string runIdentiferFormat, OracleSQLPlusIntegrator integrator, Queries queriesDataManager)
    {
      AllRuns[runIdentiferFormat] = integrator;
      // Reuses the existing inner map so other executions of the same document keep their Queries.
      var innerDict = AllQueries.ContainsKey(executeParams.OwnerUri)
        ? AllQueries[executeParams.OwnerUri] : new ConcurrentDictionary<string, Queries>();
      innerDict[executeParams.ExecutionId] = queriesDataManager;
      AllQueries[executeParams.OwnerUri] = innerDict;
    }

    /// <summary>
    /// Runs queries through a Queries manager directly, without a SQL*Plus session, and waits for
    /// them to finish. It returns whether the run was cancelled and whether a debug connection was
    /// created. On failure it returns false twice after sending an error message.
    /// </summary>
    public async Task<(bool, bool)> ScriptExecutionRequestProcessorContinue(
      ScriptExecutionRequestParams executeParams, List<QueryInfo> parsedQueries = null, DebugSessionProps debugSessionProps = null)
    {
      Queries newqueries = null;
      List<QueryInfo> parsedQueriesInfo = null;
      bool executionCancelled = false;
      bool debugConnectionCreated = false;
      ConcurrentDictionary<string, Queries> allExecutions = null;
      Queries queries = null;
      try
      {
        var startedParams = new ScriptExecutionStartedEventParams
        {
          OwnerUri = executeParams.OwnerUri,
          ExecutionId = executeParams.ExecutionId
        };
        await HostingProviderService.SendEventToChannelAsync(ScriptExecutionStartedEvent.Event,
          startedParams);

        // The whole owner URI entry is removed, and a Queries with the same ExecutionId is
        // disposed. The other executions of that document leave the map with it, because a new
        // inner map replaces it below.
        if (this.AllQueries.TryRemove(executeParams.OwnerUri, out allExecutions))
        {
          if (allExecutions.TryRemove(executeParams.ExecutionId, out queries))
          {
            queries.Dispose();
          }            
        }

        if (parsedQueriesInfo == null)
        {
          queries = new Queries(executeParams, this.HostingProviderService);
          // Pre-parsed queries are used only when the list is non-empty. Otherwise null is passed
          // on to PopulateQueries.
          if (parsedQueries != null && parsedQueries.Count > 0)
          {
            parsedQueriesInfo = parsedQueries;
          }
        }
        else
        {
          queries = newqueries;
        }
        // The document's map now holds only this execution, and it is registered before execution
        // so data and cancel requests can find it.
        allExecutions = new ConcurrentDictionary<string, Queries>();
        allExecutions[executeParams.ExecutionId] = queries;
        this.AllQueries[executeParams.OwnerUri] = allExecutions;
        if (queries != null)
        {
          // The queries are populated first, and execution is awaited to the end, unlike the
          // SQL*Plus path, which returns once its task is scheduled.
          queries.PopulateQueries(parsedQueriesInfo, debugSessionProps);
          await queries.ExecuteQueriesAsync();
        }

        // Both flags are read only after execution ends, so they reflect the final state of the
        // run.
        executionCancelled = queries != null && queries.QueryCancelled;
        debugConnectionCreated = queries.DebugConnectionCreated;
      }
      catch (Exception ex)
      {
        Logger.Log(ex);
        ScriptExecutionMessageEventParams scriptMessageEvent =
          new ScriptExecutionMessageEventParams()
          {
            OwnerUri = executeParams.OwnerUri,
            QueryId = string.Empty,
            SqlQuery = string.Empty,
            MessageType = ScriptExecutionMessageType.Error,
            Message = ex.Message,
            ExecutionId = executeParams.ExecutionId,
            MessageId = Guid.NewGuid().ToString()
          };
        await HostingProviderService.SendEventToChannelAsync(ScriptExecutionMessageEvent.Event,
          scriptMessageEvent);
      }

      return (executionCancelled, debugConnectionCreated);
    }

    /// <summary>
    /// Both arguments must be non-null, and the document must be open in the workspace. An unknown
    /// owner URI throws ArgumentException naming it.
    /// </summary>
    private void ValidateParameters(IContext<ScriptExecutionResponse> context, ScriptExecutionRequestParams executeParams)
    {
      Validator.IsParamNotNull("executeParams", executeParams);
      Validator.IsParamNotNull("context", context);
      WorkspaceService workspaceService = LanguageServerHost.Instance.ServiceRegistry.GetService<WorkspaceService>();
      if (workspaceService.Workspace.GetExistingFile(executeParams.OwnerUri) == null)
      {
        throw new ArgumentException(string.Format(LocalizedResources.WorkSpaceFileNotFound, executeParams.OwnerUri));
      }
    }

    /// <summary>
    /// Sends the next batch of result rows for a run. An unknown run gets both an error response
    /// and an error message event. A known run is answered at once and the fetch goes on in the
    /// background.
    /// </summary>
    private async Task<ScriptExecutionDataBatchResponse> ScriptExecutionDataBatchRequestProcessorAsync(
      IContext<ScriptExecutionDataBatchResponse> context, ScriptExecutionDataBatchRequestParams dataBatchParams)
    {
      try
      {
        Logger.Log(string.Format("Handling Data request, OwnerUri-{0} ExecutionId-{1}",
          dataBatchParams.OwnerUri, dataBatchParams.ExecutionId));
        Validator.IsParamNotNull("dataBatchParams", dataBatchParams);
        Validator.IsParamNotNull("context", context);

        ConcurrentDictionary<string, Queries> allDict = null;
        Queries queries = null;
        if (AllQueries.TryGetValue(dataBatchParams.OwnerUri, out allDict))
        {
          allDict.TryGetValue(dataBatchParams.ExecutionId, out queries);
        }

        if (queries == null)
        {
          await context.SendResultAsync(new ScriptExecutionDataBatchResponse
          {
            MessageType = ScriptExecutionDataBatchResponseType.Error,
            Message = LocalizedResources.QueryNotFound
          });
          var scriptMessageEvent = new ScriptExecutionMessageEventParams
          {
            OwnerUri = dataBatchParams.OwnerUri,
            ExecutionId = dataBatchParams.ExecutionId,
            QueryId = dataBatchParams.QueryId,
            SqlQuery = string.Empty,
            MessageType = ScriptExecutionMessageType.Error,
            Message = LocalizedResources.QueryNotFound,
            MessageId = Guid.NewGuid().ToString()
          };
          await HostingProviderService.SendEventToChannelAsync(ScriptExecutionMessageEvent.Event,
            scriptMessageEvent);
        }
        else
        {
          await context.SendResultAsync(new ScriptExecutionDataBatchResponse
          {
            MessageType = ScriptExecutionDataBatchResponseType.Message,
            Message = string.Empty
          });
          // Started without waiting, so the request returns while rows are fetched and sent as
          // events.
          StartScriptExecutionDataBatchRequestProcessor(dataBatchParams, queries);
        }
      }
      catch (Exception e)
      {
        Logger.Log(e);
        var scriptMessageEvent = new ScriptExecutionMessageEventParams
        {
          OwnerUri = dataBatchParams.OwnerUri,
          ExecutionId = dataBatchParams.ExecutionId,
          QueryId = dataBatchParams.QueryId,
          SqlQuery = string.Empty,
          MessageType = ScriptExecutionMessageType.Error,
          Message = e.Message,
          MessageId = Guid.NewGuid().ToString()
        };
        await HostingProviderService.SendEventToChannelAsync(ScriptExecutionMessageEvent.Event,
          scriptMessageEvent);
      }

      Logger.Log("Data request processed.");
      return null;
    }

    private void StartScriptExecutionDataBatchRequestProcessor(ScriptExecutionDataBatchRequestParams dataBatchParams, Queries queries)
    {
      // Detached thread-pool start. The async void continuation reports its own failures as
      // message events.
      Task.Run(() => { ScriptExecutionDataBatchRequestProcessorContinue(dataBatchParams, queries); }).ContinueWithOnFaulted(null);
    }

    /// <summary>
    /// Fetches and sends the requested result batch through the run's Queries. Any exception
    /// becomes an error message event for that QueryId.
    /// </summary>
    private async void ScriptExecutionDataBatchRequestProcessorContinue(
      ScriptExecutionDataBatchRequestParams dataBatchParams, Queries queries)
    {
      try
      {
        await queries.FetchAndSendQueryResultAsync(dataBatchParams);
      }
      catch (Exception e)
      {
        Logger.Log(e);
        var scriptMessageEvent = new ScriptExecutionMessageEventParams
        {
          OwnerUri = dataBatchParams.OwnerUri,
          QueryId = dataBatchParams.QueryId,
          SqlQuery = string.Empty,
          MessageType = ScriptExecutionMessageType.Error,
          Message = e.Message,
          ExecutionId = dataBatchParams.ExecutionId,
          MessageId = Guid.NewGuid().ToString()
        };
        await HostingProviderService.SendEventToChannelAsync(ScriptExecutionMessageEvent.Event,
          scriptMessageEvent);
      }
    }

    /// <summary>
    /// Logs the request and hands off to CancelSQLPlusQueryRun. An exception there is sent back as
    /// an exception response.
    /// </summary>
    private async Task<ScriptExecutionCancelResponse> ScriptExecutionCancelRequestProcessorAsync(
      IContext<ScriptExecutionCancelResponse> context, ScriptExecutionCancelRequestParams cancelParams)
    {
      try
      {
        Logger.Log(string.Format("Handling execution Cancel request, OwnerUri-{0} ExecutionId-{1}",
          cancelParams.OwnerUri, cancelParams.ExecutionId));
        await CancelSQLPlusQueryRun(context, cancelParams);
      }
      catch (Exception e)
      {
        Logger.Log(e);
        await context.SendExceptionAsync(e);
      }

      Logger.Log("Script execution cancel request processed.");
      return null;
    }

    /// <summary>
    /// Cancels one run. Without an integrator in AllRuns it still cancels a matching Queries, but
    /// it answers QueryNotFound. With one, it cancels and then answers with an empty message.
    /// </summary>
    private async Task CancelSQLPlusQueryRun(IContext<ScriptExecutionCancelResponse> context, ScriptExecutionCancelRequestParams cancelParams)
    {
      string uniqueRunId = Utilities.Utilities.GetUniqueRunId(cancelParams.OwnerUri, cancelParams.ExecutionId);
      AllRuns.TryGetValue(uniqueRunId, out var sqlPlusRun);
      if (sqlPlusRun == null)
      {
        AllQueries.TryGetValue(cancelParams.OwnerUri, out var dict);
        // The null-conditional Count treats a missing map like an empty one, so no lookup is
        // attempted.
        if (dict?.Count > 0)
        {
          dict.TryGetValue(cancelParams.ExecutionId, out var queries);
          queries?.Cancel();
        }
        await context.SendResultAsync(new ScriptExecutionCancelResponse
        {
          MessageType = ScriptExecutionCancelMessageType.Error,
          Message = LocalizedResources.QueryNotFound
        });
      }
      else
      {
        await SQLPlusScriptExecutionCancelRequestProcessorContinue(cancelParams, sqlPlusRun);
        await context.SendResultAsync(new ScriptExecutionCancelResponse
        {
          MessageType = ScriptExecutionCancelMessageType.Message,
          Message = string.Empty
        });
      }
    }

    /// <summary>
    /// Stops the SQL*Plus run first and then the Queries' outstanding tasks. A cancel failure is
    /// sent as a message event, and the cancelled event is sent on every path.
    /// </summary>
    private async Task SQLPlusScriptExecutionCancelRequestProcessorContinue(
      ScriptExecutionCancelRequestParams cancelParams,
      OracleSQLPlusIntegrator sqlplusRun)
    {
      try
      {
        // CancelScriptRun may throw QueryAlreadyCancelledException, which the first catch turns
        // into an error message.
        sqlplusRun.CancelScriptRun();
        string uniqueRunId = Utilities.Utilities.GetUniqueRunId(cancelParams.OwnerUri, cancelParams.ExecutionId);
        AllRuns.TryGetValue(uniqueRunId, out var sqlPlusRun);
        AllQueries.TryGetValue(cancelParams.OwnerUri, out var dict);
        if (dict != null)
        {
          dict.TryGetValue(cancelParams.ExecutionId, out var queries);
          queries?.CancelAllOutStandingTasks();
        }
      }
      catch (QueryAlreadyCancelledException e)
      {
        Logger.Log(e);
        ScriptExecutionMessageEventParams scriptMessageEvent =
          new ScriptExecutionMessageEventParams()
          {
            OwnerUri = cancelParams.OwnerUri,
            SqlQuery = string.Empty,
            MessageType = ScriptExecutionMessageType.Error,
            Message = e.Message,
            ExecutionId = cancelParams.ExecutionId,
            MessageId = Guid.NewGuid().ToString()
          };
        await HostingProviderService.SendEventToChannelAsync(ScriptExecutionMessageEvent.Event,
          scriptMessageEvent);
      }
      catch (Exception e)
      {
        Logger.Log(e);
        ScriptExecutionMessageEventParams scriptMessageEvent =
          new ScriptExecutionMessageEventParams()
          {
            OwnerUri = cancelParams.OwnerUri,
            SqlQuery = string.Empty,
            MessageType = ScriptExecutionMessageType.Error,
            Message = e.Message,
            ExecutionId = cancelParams.ExecutionId
          };
        await HostingProviderService.SendEventToChannelAsync(ScriptExecutionMessageEvent.Event,
          scriptMessageEvent);
      }

      // Reached after either catch as well, so the client always learns that cancellation ended.
      ScriptExecutionCancelledEventParams cancelledEventParams = new ScriptExecutionCancelledEventParams()
      {
        OwnerUri = (cancelParams.OwnerUri),
        Message = string.Empty,
        ExecutionId = cancelParams.ExecutionId
      };
      await HostingProviderService.SendEventToChannelAsync(ScriptExecutionCancelledEvent.Event,
        cancelledEventParams);
    }

    /// <summary>
    /// Logs, starts the clear on the thread pool and returns at once, so the event handler does not
    /// wait on the work.
    /// </summary>
    private async Task ScriptExecutionClearEventProcessorAsync(IContext context,
      ScriptExecutionClearEventParams clearParams)
    {
      Logger.Log(string.Format("Handling execution Clear request, OwnerUri-{0} ExecutionId-{1}",
        clearParams.OwnerUri, clearParams.ExecutionId));
      StarScriptExecutionClearEventProcessor(clearParams);
      await Task.CompletedTask;
      Logger.Log("Script execution Clear request processed.");
    }

    private void StarScriptExecutionClearEventProcessor(ScriptExecutionClearEventParams clearParams)
    {
      Task.Run(() => { ScriptExecutionClearEventProcessorContinue(clearParams); }).ContinueWithOnFaulted(null);
    }

    /// <summary>
    /// For each listed resource, results are cleared for its QueryId only when a run for that owner
    /// URI and ExecutionId is registered in AllRuns. Resources without one are skipped.
    /// </summary>
    private void ScriptExecutionClearEventProcessorContinue(
      ScriptExecutionClearEventParams clearParams)
    {
      Logger.Log("Clearing script execution results.");

      foreach (var ro in clearParams.ResourceList)
      {
        string uniqueRunId = Utilities.Utilities.GetUniqueRunId(ro.OwnerUri, ro.ExecutionId);
        AllRuns.TryGetValue(uniqueRunId, out var sqlPlusRun);
        if (sqlPlusRun != null)
        {
          AllRuns.TryGetValue(uniqueRunId, out var sqlPlusRun1);
          AllQueries.TryGetValue(ro.OwnerUri, out var dict);
          if (dict != null)
          {
            dict.TryGetValue(ro.ExecutionId, out var queries);
            queries?.Clear(ro.QueryId);
          }
        }
      }

      Logger.Log("Cleared script execution results.");
    }

    /// <summary>
    /// Starts disposal in the background and returns without waiting.
    /// </summary>
    private async Task ScriptExecutionDisposeEventProcessorAsync(IContext context, ScriptExecutionDisposeEventParams disposeParams)
    {
      Logger.Log(string.Format("Handling execution Dispose request, OwnerUri-{0} ExecutionId-{1}",
                    disposeParams.OwnerUri, disposeParams.ExecutionId));
      StarScriptExecutionDisposeEventProcessor(disposeParams);
      await Task.CompletedTask;
      Logger.Log("Script execution dispose request processed.");
    }

    /// <summary>
    /// Only the owner URI's session entry is removed. The run and query maps stay as they are, and
    /// the next run for the document builds a new session.
    /// </summary>
    private async Task ScriptExecutionResetEventProcessorAsync(IContext context, ScriptExecutionResetEventParams resetParams)
    {
      Logger.Log("Handling execution Reset request");
      SqlPlusSessions.TryRemove(resetParams.OwnerUri, out var _);

      await Task.CompletedTask;
      Logger.Log("Script execution Reset request processed.");
    }

    private void StarScriptExecutionDisposeEventProcessor(ScriptExecutionDisposeEventParams disposeParams)
    {
      Task.Run(() => { ScriptExecutionDisposeEventProcessorContinueNew(disposeParams); }).ContinueWithOnFaulted(null);
    }

    /// <summary>
    /// Removes and terminates the run for this ExecutionId, then removes every Queries of the owner
    /// URI and cancels, cancels outstanding tasks and disposes each one. Every step has its own
    /// try, so one failure does not stop the rest, and the outer catch swallows everything else.
    /// </summary>
    private void ScriptExecutionDisposeEventProcessorContinueNew(ScriptExecutionDisposeEventParams disposeParams)
    {
      try
      {
        Logger.Log("Disposing script execution results.");
        string uniqueRunId = Utilities.Utilities.GetUniqueRunId(disposeParams.OwnerUri, disposeParams.ExecutionId);
        // TryRemove takes the run out of the map before its session is terminated, so later
        // lookups no longer find it.
        AllRuns.TryRemove(uniqueRunId, out var sqlPlusRun);
        if (sqlPlusRun != null)
        {
          try
          {
            sqlPlusRun.TerminateSession();
          }
          catch
          {
          }
        }
        // The whole document entry is removed, which covers every ExecutionId of that owner URI
        // and not only the one named in the event.
        AllQueries.TryRemove(disposeParams.OwnerUri, out var dict);
        if (dict?.Count > 0)
        {
          foreach (var query in dict.Values)
          {
            try
            {
              query?.Cancel();
            }
            catch (Exception e)
            {
              Logger.Log(e);
            }

            try
            {
              query?.CancelAllOutStandingTasks();
            }
            catch (Exception e)
            {
              Logger.Log(e);
            }

            try
            {
              query?.Dispose();
            }
            catch (Exception e)
            {
              Logger.Log(e);
            }
          }
        }
      }
      catch
      {
      }
    }

    /// <summary>
    /// Copies the new query execution settings into the shared server configuration. A failure is
    /// sent to the client through context, and completion is logged either way.
    /// </summary>
    public async Task ConfigurationChangedNotificationProcessorAsync(
      OracleLangServerSettings newConfig, OracleLangServerSettings oldConfig, IContext context)
    {
      Logger.Log("process the configuration change event received from client");
      try
      {
        ZalraNia.Contract.ServerConfig.Instance.QueryExecutionSettings.UpdateSettings(
          newConfig.OracleLangServerSettingValues.QueryExecutionSettings);
        await Task.FromResult(true);
      }
      catch (Exception ex)
      {
        Logger.Log(ex);
        await context.SendExceptionAsync(ex);
      }
      finally
      {
        Logger.Log("Configuration change event processed");
      }
    }

    /// <summary>
    /// Cancels whatever runs for a document: the session's script run first, then each Queries of
    /// the owner URI. Every exception is swallowed, and a document with nothing running is a no-op.
    /// </summary>
    public void CancelQueryExecution(string ownerURI)
    {
      try
      {
        if (SqlPlusSessions.TryGetValue(ownerURI, out var integrator) && integrator != null)
        {
          integrator.CancelScriptRun();
        }
        AllQueries.TryGetValue(ownerURI, out var dict);
        if (dict?.Count > 0)
        {
          foreach (var queries in dict.Values)
          {
            this.CancelQueries(queries);
          }
        }
      }
      catch
      {
      }
    }

    /// <summary>
    /// Swallows errors so that one failing Queries does not stop the loop in CancelQueryExecution.
    /// </summary>
    private void CancelQueries(Queries queries)
    {
      try
      {
        queries?.Cancel();
      }
      catch
      {
      }
    }

    /// <summary>
    /// Starts saving one query result. An unknown run or query gets an error through the finished
    /// event and no response. A known one is answered and saved in the background.
    /// </summary>
    private async Task<SaveQueryResultResponse> SaveQueryResultRequestProcessorAsync(
      IContext<SaveQueryResultResponse> context, SaveQueryResultRequestParams requestParams)
    {
      try
      {
        Validator.IsParamNotNull("requestParams", requestParams);
        Validator.IsParamNotNull("context", context);
        Validator.IsParamNotNull("OwnerUri", requestParams.OwnerUri);
        Validator.IsParamNotNull("QueryId", requestParams.QueryId);
        Logger.Log(string.Format("Handling SaveQueryResult request, OwnerUri-{0} ExecutionId-{1}",
          requestParams.OwnerUri, requestParams.ExecutionId));
        Queries queries;
        // Because && binds tighter than ||, the third clause is true only when neither QueryId nor
        // BindVariableId belongs to the run, so either id is enough.
        if (!AllQueries.TryGetValue(requestParams.OwnerUri, out var allQueries)
            || !allQueries.TryGetValue(requestParams.ExecutionId, out queries)
            || !queries.ContainsQuery(requestParams.QueryId) && !queries.ContainsQuery(requestParams.BindVariableId))
        {
          var eventParams = new SaveQueryResultFinishedEventParams
                            {
                              OwnerUri = requestParams.OwnerUri,
                              ExecutionId = requestParams.ExecutionId,
                              QueryId = requestParams.QueryId,
                              QueryResultId = requestParams.QueryResultId,
                              MessageType = SaveQueryResultMessageType.Error,
                              Message = LocalizedResources.QueryNotFound,
                              SaveDataToFile = requestParams.SaveDataToFile
                            };
          await HostingProviderService.SendEventToChannelAsync(SaveQueryResultFinishedEvent.Event,
            eventParams);
        }
        else
        {
          await context.SendResultAsync(new SaveQueryResultResponse
                                        {
                                          MessageType = SaveQueryResultMessageType.Message,
                                          Message = "Started saving query result"
                                        });
          // Started without waiting. The outcome reaches the client only through
          // SaveQueryResultFinishedEvent.
          SaveQueryResultRequestProcessor(requestParams, queries);
        }
      }
      catch (Exception e)
      {
        Logger.Log(e);
        var eventParams = new SaveQueryResultFinishedEventParams
                          {
                            OwnerUri = requestParams.OwnerUri,
                            ExecutionId = requestParams.ExecutionId,
                            QueryId = requestParams.QueryId,
                            QueryResultId = requestParams.QueryResultId,
                            MessageType = SaveQueryResultMessageType.Error,
                            Message = e.Message,
                            SaveDataToFile = requestParams.SaveDataToFile
                          };
        await HostingProviderService.SendEventToChannelAsync(SaveQueryResultFinishedEvent.Event,
          eventParams);
      }

      Logger.Log("SaveQueryResult request processed.");
      return null;
    }

    private void SaveQueryResultRequestProcessor(SaveQueryResultRequestParams requestParams, Queries queries)
    {
      Task.Run(() => { SaveQueryResultRequestProcessorContinue(requestParams, queries); }).ContinueWithOnFaulted(null);
    }

    /// <summary>
    /// Saves the result and always sends a finished event. On success it carries the formatted
    /// result and a message naming FileName, and on failure the exception text.
    /// </summary>
    private async void SaveQueryResultRequestProcessorContinue(
      SaveQueryResultRequestParams requestParams, Queries queries)
    {
      var eventParams = new SaveQueryResultFinishedEventParams
      {
        OwnerUri = requestParams.OwnerUri,
        ExecutionId = requestParams.ExecutionId,
        QueryId = requestParams.QueryId,
        QueryResultId = requestParams.QueryResultId,
        FileName = requestParams.FileName,
        SaveDataToFile = requestParams.SaveDataToFile
      };

      try
      {
        eventParams.FormattedResult = await queries.SaveQueryResultAsync(requestParams);
        eventParams.MessageType = SaveQueryResultMessageType.Message;
        eventParams.Message = string.Format(LocalizedResources.SuccessfullySavedToFile, requestParams.FileName);
      }
      catch (Exception e)
      {
        Logger.Log(e);
        eventParams.MessageType = SaveQueryResultMessageType.Error;
        eventParams.Message = e.Message;
      }

      await HostingProviderService.SendEventToChannelAsync(SaveQueryResultFinishedEvent.Event,
        eventParams);
    }

    /// <summary>
    /// Cancels save operations for one query result. A response is always sent, with QueryNotFound
    /// when the run or its QueryId is unknown.
    /// </summary>
    private async Task<SaveQueryResultCancelResponse> SaveQueryResultCancelRequestProcessorAsync(
      IContext<SaveQueryResultCancelResponse> context, SaveQueryResultCancelRequestParams requestParams)
    {
      SaveQueryResultCancelResponse response = new SaveQueryResultCancelResponse();
      try
      {
        Validator.IsParamNotNull("requestParams", requestParams);
        Validator.IsParamNotNull("context", context);
        Validator.IsParamNotNull("OwnerUri", requestParams.OwnerUri);
        Validator.IsParamNotNull("QueryId", requestParams.QueryId);
        Logger.Log(string.Format("Handling SaveQueryResult Cancel request, OwnerUri-{0} ExecutionId-{1}",
          requestParams.OwnerUri, requestParams.ExecutionId));
        Queries queries = null;
        if (AllQueries.TryGetValue(requestParams.OwnerUri, out var allQueries))
        {
          allQueries.TryGetValue(requestParams.ExecutionId, out queries);
        }

        // Only QueryId is checked here, so a save started through BindVariableId alone counts as
        // not found.
        if (queries == null || !queries.ContainsQuery(requestParams.QueryId))
        {
          response.MessageType = SaveQueryResultMessageType.Error;
          response.Message = LocalizedResources.QueryNotFound;
        }
        else if (queries != null)
        {
          queries.CancelSaveOperations(requestParams.QueryId, requestParams.QueryResultId);
          response.MessageType = SaveQueryResultMessageType.Message;
          response.Message = "Request processed successfully";
        }
      }
      catch (Exception e)
      {
        Logger.Log(e);
        response.MessageType = SaveQueryResultMessageType.Error;
        response.Message = e.Message;
      }

      await context.SendResultAsync(response);
      Logger.Log("SaveQueryResult Cancel request processed.");
      return null;
    }

    /// <summary>
    /// Returns the statement text to run and its parsed command without executing anything. It uses
    /// the document's "LanguageService" connection and creates and stores a session when the
    /// document has none. It applies the same column padding as a run and can append a terminator.
    /// </summary>
    public (string, OracleSQLPlusISQLCommand) getStatementAndCommand(ScriptExecutionRequestParams executeParams, StatementParseOptions options)
    {
      ConnectionServiceProvider connectionService =
        LanguageServerHost.Instance.ServiceRegistry
          .GetService<ConnectionServiceProvider>();
      DbConnection connection = null;
      OracleSQLPlusIntegrator integrator = null;
      string content = string.Empty;
      OracleSQLPlusISQLCommand cmd = null;
      try
      {
        var providerType = OracleDBProviderType.EF;
        DbProvider dbProviderForConnection = ConnectionServiceProvider.GetProvider(providerType);
        OracleConnectionInfoStorage info;
        // Unlike a run, this lookup uses the "LanguageService" connection type rather than
        // "Default".
        if (connectionService.TryFindConnection(executeParams.OwnerUri, out info))
          info.GetAConnectionBasedOnType("LanguageService", out connection);

        bool alreadyContainsIntegrator = SqlPlusSessions.TryGetValue(executeParams.OwnerUri, out integrator);
        // A closed connection is dropped and reported through ValidateConnection, just as in a
        // run.
        if (!ValidateConnection(connection, integrator, connectionService, executeParams.OwnerUri))
        {
          connection = null;
        }

        string pathTNSAdmin;
        string pathWallet;
        if (connection != null)
        {
          pathTNSAdmin = connection.TNSAdminLocation(dbProviderForConnection);
          pathWallet = connection.WalletLocation(dbProviderForConnection);
        }
        else
        {
          pathTNSAdmin = ZalraNia.Contract.ServerConfig.Instance.Connection.ConfigFilesLocation;
          pathWallet = ZalraNia.Contract.ServerConfig.Instance.Connection.WalletFileLocation;
        }
        Queries queriesTemp = null;
        // An existing session is reused without Update. A new one gets an empty header,
        // executeWithoutConnection false, and the same callbacks as a run.
        if (!alreadyContainsIntegrator)
        {
          integrator = new OracleSQLPlusIntegrator(HostingProviderService, executeParams);
          queriesTemp = new Queries(executeParams, HostingProviderService);
          WorkspaceService workspace = LanguageServerHost.Instance.ServiceRegistry.GetService<WorkspaceService>();
          string workingDirectory = null;
          ScriptPathResolvedAttributes sourceFilepathAttributes = PathUtils.SimplifyFileURItoPath(executeParams.OwnerUri);
          workingDirectory = Path.GetDirectoryName(sourceFilepathAttributes.LocalFilePath);
          string scriptExecutionHeader = string.Empty;
          integrator.InitializeSQLPlusSession(connection, dbProviderForConnection, pathTNSAdmin, pathWallet,
            queriesTemp, workingDirectory, sourceFilepathAttributes.LocalFilePath, false, scriptExecutionHeader, OnSqlPlusConnect, OnSqlPlusDisconnect);
          SqlPlusSessions[executeParams.OwnerUri] = integrator;
        }
        
        // Inline scripts are returned as they are, and cmd stays null, so no terminator is added
        // to them.
        if (executeParams.ParseInlineScript)
        {
          content = executeParams.InlineScript;
        }
        else
        {
          int startColumn = 0;
          (string, int, OracleSQLPlusISQLCommand) contentAndTerminalLine = integrator.GetContent(executeParams, options);          
          (content, startColumn, cmd) = contentAndTerminalLine;

          if (executeParams.ExecutionMode == ScriptExecutionMode.Selection)
          {
            if (executeParams.Selection != null)
            {
              if (executeParams.Selection.StartColumn > 1)
              {
                // Selection offset as in a run: with a GetContent offset of 0 and StartColumn 5
                // the offset becomes 5.
                startColumn = startColumn + executeParams.Selection.StartColumn;
              }
            }
          }

          if (startColumn > 0)
          {
            // Left-pads to the offset, so "select 1" with offset 5 becomes five spaces plus the
            // text.
            content = content.PadLeft(startColumn + content.Length);
          }
        }
        // Adds a terminator only when asked and the command has none. PL/SQL-creating commands,
        // labels and BEGIN blocks get " /", so "begin null; end;" becomes "begin null; end; /".
        // Everything else gets ";", so "select 1 from dual" becomes "select 1 from dual;".
        if (options.AppendSemicolon && cmd != null && string.IsNullOrEmpty(cmd.StatementTerminator))
        {
          content = (cmd.CreatePLSQLCmd || cmd.StmtSubType == OracleSQLPlusStmtSubType.G_S_PLSQLLABEL || cmd.StmtSubType == OracleSQLPlusStmtSubType.G_S_BEGIN) ? content + " /" : content + ";";
        }
      }
      catch (Exception e)
      {
        // Errors are only logged. The caller gets whatever content and cmd held when the exception
        // happened, at first an empty string and null.
        Logger.Log(e);
      }
      return (content, cmd);
    }
  }
}
