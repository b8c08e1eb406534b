/*
 * Provides SQL intellisense for editor files by answering client requests and events through the
 * communication manager, and by reacting to connection and workspace callbacks. Each file URI can
 * own a ScriptMetadataCache, kept in a lock-guarded dictionary. A cache is created and filled in a
 * background task when an editor connection opens, and removed when the file disconnects or
 * switches to a non-Oracle language flavor. Request handlers read the workspace file or the cache,
 * parse the statement around the caret where needed, and reply through the request context,
 * sending exceptions there instead of throwing. Failures from database work pass through one
 * helper that may reopen a dropped connection and ask the client to rebuild. Initialize has to run
 * first, since it sets the hosting provider and the service instances that every handler uses.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.Common;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Oracle.Management.Omo;
using Oracle.Tools.Shared.Intellisense;
using Oracle.VsDevTools.ManagedSqlPlus;
using OracleInternal.StatementsInfo;

using ZalraNia.Contract;
using ZalraNia.Infrastructure;
using ZalraNia.Services.ConnectionManager;
using ZalraNia.Services.ConnectionManager.Contracts;
using ZalraNia.Services.LanguageService.Contracts;
using ZalraNia.Services.ScriptExecutionService;
using ZalraNia.Services.ScriptExecutionService.Contracts;
using ZalraNia.Services.Workspace;
using ZalraNia.Services.Workspace.Contracts;
using ZalraNia.Utilities;
using static ZalraNia.Services.ConnectionManager.ConnectionServiceProvider;

namespace ZalraNia.Services.LanguageService
{
    /// <summary>
    /// Provider for the memory intellisense services.
    /// </summary>
    internal class LanguageServiceProvider : IHostedService
    {
        /// <summary>
        /// Guards every read and write of ScriptMetaDataInfoMap, which is a plain Dictionary. The
        /// map is touched from request handlers, from disconnect callbacks and from background
        /// Task.Run bodies that can run at the same time.
        /// </summary>
        private readonly object metaDataMapLockObj = new object();

        /// <summary>
        /// Dictionary to maintain the fileuri to entity metadata list dictionary.
        /// </summary>
        private Lazy<Dictionary<string, ScriptMetadataCache>> scriptMetaDataInfoMapVar = new Lazy<Dictionary<string, ScriptMetadataCache>>(() => new Dictionary<string, ScriptMetadataCache>());

        /// <summary>
        /// Creates the underlying dictionary on first access through Lazy. Every access in this
        /// class goes through this property inside lock(metaDataMapLockObj), and callers outside a
        /// lock would break that rule.
        /// </summary>
        private Dictionary<string, ScriptMetadataCache> ScriptMetaDataInfoMap
        {
            get {
                return scriptMetaDataInfoMapVar.Value;
            }
        }

        /// <summary>
        /// For non-Oracle langservice cases, files uris are added in this concurrent bag.
        /// </summary>
        private ConcurrentDictionary<string,bool> langserviceDisabledUri = new ConcurrentDictionary<string, bool>();

        /// <summary>
        /// Connection Manager instance to track new connections and perform disconnects.
        /// </summary>
        private ConnectionServiceProvider ConnectionManagerInstance = null;

        /// <summary>
        /// Workspace Services instance
        /// </summary>
        private WorkspaceService WorkspaceServiceInstance = null;

        /// <summary>
        /// Per-URI list of background intellisense build tasks. InitializeLanguageServiceAsync adds
        /// each task, a continuation removes it when it ends, and the disconnect handler returns
        /// whatever is still listed for the URI.
        /// </summary>
        private ConcurrentDictionary<string, List<Task>> m_languageServiceTasksInProgress = new ConcurrentDictionary<string, List<Task>>();
        /// <summary>
        /// Passed to the Utils helpers together with m_languageServiceTasksInProgress, because the
        /// ConcurrentDictionary protects only its own entries and not the List&lt;Task&gt; stored
        /// under each key.
        /// </summary>
        private readonly object tasksInProgressLockObj = new object();

        /// <summary>
        /// Provider for the communication manager
        /// </summary>
        private ICommunicationManager HostingProviderService { get; set; }

        /// <summary>
        /// Function called from base class to do the needful initialization of the implemented hosted service
        /// </summary>
        override public void Initialize(ICommunicationManager hostingProvider)
        {
            Logger.Log("Initializing Language service",
                        StackTraceUtility.CurrentMethodName(),
                        StackTraceUtility.CurrentFileName(),
                        StackTraceUtility.CurrentLineNumber());

            // Has to be set before any handler runs, because request replies, diagnostics and
            // clear/rebuild events all go through this provider.
            HostingProviderService = hostingProvider;

            // Event listeners send no reply. The request handlers registered below each answer
            // through their IContext.
            hostingProvider.AddEventListenerHandler(RebuildIntelliSenseEvent.Event, RebuildIntelliSenseEventProcessorAsync);

            hostingProvider.AddEventListenerHandler(LanguageServiceChangedNotification.Event, DidChangeLanguageFlavorNotificationProcessorAsync);

            // Token and method-parameter requests share one handler. GetIntelliSenseTokensAsync
            // tells them apart by tokenRequest.Source and skips statement parsing for method
            // parameters.
            hostingProvider.AddRequestHandler(IntelliSenseTokenRequest.Request, GetIntelliSenseTokensAsync);

            hostingProvider.AddRequestHandler(MethodParameterTokenRequest.Request, GetIntelliSenseTokensAsync);

            // The three object-fetch requests differ in what they return. The sub-object request
            // returns CompletionItems, the schema request returns only an acknowledgement, and the
            // public-synonym request returns an OracleSubObjectInfo.
            hostingProvider.AddRequestHandler(IntelliSenseFetchSubObjectRequest.Request, GetIntelliSenseSubObjectsAsync);

            hostingProvider.AddRequestHandler(IntelliSenseFetchObjectsForSchema.Request, GetIntelliSenseObjectsForSchemaAsync);

            hostingProvider.AddRequestHandler(IntelliSenseFetchPublicSynonymSubObjectRequest.Request, GetIntelliSensePublicSynonymSubObjectsAsync);

            hostingProvider.AddRequestHandler(IntelliSenseFetchMultipleObjectsRequest.Request, FetchIntelliSenseMultipleObjectsAsync);

            // Caret-context request. It parses the statement under the caret and reports
            // identifier state, tokens and scope items.
            hostingProvider.AddRequestHandler(StatementContextRequest.Type, GetStatementContextAsync);

            // Register with different services
            ConnectionManagerInstance = Factory.GetServiceRegistry().GetService<ConnectionServiceProvider>();
            // Without the connection service, the connect and disconnect callbacks are never
            // registered, so no cache is built when an editor connects.
            if (ConnectionManagerInstance != null)
            {
                // Called on every connection. InitializeLanguageServiceOnConnectAsync filters for
                // default editor connections before building a cache.
                ConnectionManagerInstance.RegisterOnConnectionTask(InitializeLanguageServiceOnConnectAsync);
                // The disconnecting callback clears the file's cache and hands back the build
                // tasks still running for that file.
                ConnectionManagerInstance.RegisterOnDisconnectingTask(ConnectionDisconnectingHandlerAsync);
            }

            // The workspace service supplies the open script files that GetStatementContextAsync
            // and GetIntelliSenseTokensAsync read.
            WorkspaceServiceInstance = Factory.GetServiceRegistry().GetService<WorkspaceService>();

            if (WorkspaceServiceInstance != null)
            {
                // Configuration changes push the new intellisense settings into ServerConfig.
                WorkspaceServiceInstance.RegisterConfigChangeCallback(ConfigurationChangedNotificationProcessorAsync);
                // Opening and closing a document both publish an empty diagnostics list for that
                // file.
                WorkspaceServiceInstance.RegisterTextDocCloseCallback(DocumentClosedNotificationProcessorAsync);
                WorkspaceServiceInstance.RegisterTextDocOpenCallback(DocumentOpenNotificationProcessorAsync);
            }
            else
            {
                // A missing workspace service only produces a warning. Initialization still
                // completes, and the handlers that read the workspace will fail inside their own
                // try blocks.
                Logger.Warning("Could not find workspace service",
                        StackTraceUtility.CurrentMethodName(),
                        StackTraceUtility.CurrentFileName(),
                        StackTraceUtility.CurrentLineNumber());
            }

            Logger.Log("Done initializing Language service",
                        StackTraceUtility.CurrentMethodName(),
                        StackTraceUtility.CurrentFileName(),
                        StackTraceUtility.CurrentLineNumber());
        }

        /// <summary>
        /// For the input caret position, finds the various scopes to be considered for intellisense
        /// </summary>
        /// <param name="context"></param>
        /// <param name="request"></param>
        /// <returns></returns>
        private async Task<StatementContextResponse> GetStatementContextAsync(IContext<StatementContextResponse> context, StatementContextRequestParams request)
        {
            // Builds a zero-width selection at the caret and asks the script execution service for
            // the statement and command around it. It then parses the statement to learn whether
            // the caret is in an identifier or in a CREATE OR REPLACE head, and, outside that
            // case, collects tokens and scope items. The real reply always goes through context;
            // the returned value is always null.
            try
            {
                Logger.Log("Processing GetStatementContextAsync request",
                        StackTraceUtility.CurrentMethodName(),
                        StackTraceUtility.CurrentFileName(),
                        StackTraceUtility.CurrentLineNumber());
                // A file the workspace does not know yields null, and the method then sends the
                // default response with IsIdentifier false and no token info.
                PLSQLScriptFile script = WorkspaceServiceInstance.Workspace.GetExistingFile(request.FileUri);
                // Default answer, used for an unknown file or when no statement is found.
                StatementContextResponse response = new StatementContextResponse() { IsIdentifier = false };
                if (script != null)
                {
                    ScriptExecutionRequestParams scriptExecuteRequest = new ScriptExecutionRequestParams()
                    {
                        OwnerUri = request.FileUri,
                        ExecutionMode = ScriptExecutionMode.Selection,
                        Selection = new ScriptSelection()
                        {
                            StartLine = request.Line,
                            StartColumn = request.Column,
                            EndLine = request.Line,
                            EndColumn = request.Column
                        }
                    };

                    (var statement, var iSqlCommand) = LanguageServerHost.Instance.ServiceRegistry.GetService<ScriptExecutionService.ScriptExecutionService>().getStatementAndCommand(scriptExecuteRequest,
                                                                                new StatementParseOptions()
                                                                                {
                                                                                    AppendSemicolon = true,
                                                                                    CheckColumn = true,
                                                                                    KeepHyphen = true
                                                                                });
                    

                    // No statement at the caret sends the default response and returns at once.
                    // Returning here keeps the later SendResultAsync from sending a second reply.
                    if (string.IsNullOrEmpty(statement) || iSqlCommand == null)
                    {
                        await context.SendResultAsync(response);
                        return null;
                    }

                    // Stays null if parsing throws, and the null is still handed on to ParserUtils
                    // and GetItemsinScope below.
                    OracleInternal.StatementsInfo.ParseContext parseContext  =  null;
                    bool isOfReplaceOrCreate = false;
                    try
                    {
                        parseContext = oracleAutoCompletionHelper.getParseContext(statement);
                        (var isInIdentifier, var isReplaceOrCreate) = getInfoFromContext(parseContext, request.Line - iSqlCommand.StartLine, request.Column - iSqlCommand.StartColumn);
                        // Can be changed again later by GetItemsinScope, which returns an updated
                        // identifier flag.
                        response.IsIdentifier = isInIdentifier;
                        isOfReplaceOrCreate = isReplaceOrCreate;
                    }
                    catch (Exception)
                    {
                        // A parse failure is only logged. The response keeps IsIdentifier false,
                        // isOfReplaceOrCreate stays false, and token lookup still runs.
                        Logger.Log($"Failed to parse statement, parseContext not generated",
                            StackTraceUtility.CurrentMethodName(),
                            StackTraceUtility.CurrentFileName(),
                            StackTraceUtility.CurrentLineNumber());
                    }

                    // When the caret sits on REPLACE right after create_plsql, token and scope
                    // lookup is skipped, and the response carries only the identifier flag.
                    if (!isOfReplaceOrCreate)
                    {
                        // Marked as a Hover source, unlike the requests that
                        // GetIntelliSenseTokensAsync serves.
                        TokenRequestParameter tokenRequest = new TokenRequestParameter()
                        {
                            Line = request.Line,
                            Column = request.Column,
                            URI = request.FileUri,
                            Source = TokenSource.Hover
                        };

                        // The offset is written back onto the request, so GetItemsinScope, which
                        // gets the same request object, sees it along with GetTokens.
                        request.Offset = ParserUtils.GetPositionFromLineAndColumn(parseContext, script,
                            request.Line, request.Column, iSqlCommand.StartLine, iSqlCommand.StartColumn);

                        // Unlike the token request path, this passes the statement text and the
                        // computed offset into GetTokens.
                        response.TokenInfo = DocumentLangServiceInfo.GetTokens(script, tokenRequest, statement, request.Offset);
                        // Scope items, alias info and the final identifier flag come back as one
                        // tuple, and only when tokens were found. Otherwise ScopeItems keeps its
                        // default.
                        if (response.TokenInfo != null)
                        {
                            (response.ScopeItems, response.TokenInfo.AliasInfo, response.IsIdentifier) = DocumentLangServiceInfo.GetItemsinScope(response.TokenInfo, parseContext, request, iSqlCommand, response.IsIdentifier);
                        }
                    }
                }

                // The single reply for every path that did not return early.
                await context.SendResultAsync(response);

                Logger.Log("Processed GetStatementContext request",
                        StackTraceUtility.CurrentMethodName(),
                        StackTraceUtility.CurrentFileName(),
                        StackTraceUtility.CurrentLineNumber());
            }
            catch (Exception ex)
            {

                // Any failure, including a missing workspace service, is logged and sent to the
                // client as an exception reply.
                Logger.Log(ex,
                    StackTraceUtility.CurrentMethodName(),
                    StackTraceUtility.CurrentFileName(),
                    StackTraceUtility.CurrentLineNumber());

                // After the exception reply, the method still returns null like the success path.
                await context.SendExceptionAsync(ex);
            }
            return null;
        }

        /// <summary>
        /// function to get the list of Intellisense objects for a particular schema
        /// </summary>
        /// <param name="contextForRequest"></param>
        /// <param name="reqParameter"></param>
        /// <returns></returns>
        private async Task<int> GetIntelliSenseObjectsForSchemaAsync(IContext<int> contextForRequest, FetchSubObjectRequestParameter reqParameter)
        {
            // The reply carries only this constant. The cache is given HostingProviderService, so
            // the fetched objects are not part of this reply.
            int retValue = 1;
            try
            {
                // Logs the request start.
                Logger.Log("Processing GetIntelliSenseObjectsForSchemaAsync Request for user: other.",
                    StackTraceUtility.CurrentMethodName(),
                    StackTraceUtility.CurrentFileName(),
                    StackTraceUtility.CurrentLineNumber());

                // Looks up an existing cache only (create is false), including the explorer-editor
                // mapping inside GetMetadataForScript.
                await (GetMetadataForScript(reqParameter.URI)).FetchObjectsAsync(reqParameter.SchemaName, reqParameter.URI, HostingProviderService);

                // Acknowledges completion with 1 after the fetch has been awaited.
                await contextForRequest.SendResultAsync(retValue);
                Logger.Log("Processed GetIntelliSenseObjectsForSchemaAsync Request for user: other.",
                    StackTraceUtility.CurrentMethodName(),
                    StackTraceUtility.CurrentFileName(),
                    StackTraceUtility.CurrentLineNumber());
            }
            catch (Exception exp)
            {
                // The client hears about the failure first. After that, the helper logs it and may
                // try to reopen a dropped connection.
                await contextForRequest.SendExceptionAsync(exp);
                // May send a rebuild event to the client if reopening the connection succeeds.
                LogExceptionAndCheckIfConnectionDropped(reqParameter.URI, exp);
            }

            // Returns 1 on both success and failure, since the outcome was already reported
            // through the context.
            return retValue;
        }

        /// <summary>
        /// function to get the list of Intellisense subobjects corresponding to the object
        /// this function actively sends the list of subobjects instead of waiting for it to come via the dll callback method
        /// </summary>
        /// <param name="contextForRequest"></param>
        /// <param name="reqParameter"></param>
        /// <returns></returns>
        private async Task<List<CompletionItem>> GetIntelliSenseSubObjectsAsync(IContext<List<CompletionItem>> contextForRequest, FetchSubObjectRequestParameter reqParameter)
        {
            // Unlike the schema fetch, this handler returns the fetched completion items directly
            // in the reply.
            Logger.Log("Processing GetIntelliSenseSubObjectsAsync Request",
                StackTraceUtility.CurrentMethodName(),
                StackTraceUtility.CurrentFileName(),
                StackTraceUtility.CurrentLineNumber());

            // All failures, including a lookup that found no cache, end in the catch below.
            try
            {
                // Lookup only. A missing cache is not created here.
                ScriptMetadataCache scriptMetaData = GetMetadataForScript(reqParameter.URI);

                // Just like FetchObjectsAsync ==> but the query result is sent directly to the caller.
                var result = await scriptMetaData.GetObjectsAsync(reqParameter.ObjectName,
                                                                  reqParameter.ChildObjectName,
                                                                  reqParameter.SchemaName,
                                                                  reqParameter.ObjectType);
                
                // Sends the list as returned by the cache, which may be empty.
                await contextForRequest.SendResultAsync(result);

                Logger.Log("GetIntelliSenseSubObjectsAsync Request Processed",
                        StackTraceUtility.CurrentMethodName(),
                        StackTraceUtility.CurrentFileName(),
                        StackTraceUtility.CurrentLineNumber());
            }
            catch (Exception exp)
            {
                // Failure is sent first and then passed to the connection-drop check for the same
                // URI.
                await contextForRequest.SendExceptionAsync(exp);
                LogExceptionAndCheckIfConnectionDropped(reqParameter.URI, exp);
            }

            // The result was already sent through the context, so the return value is not used to
            // carry it.
            return null;
        }

        /// <summary>
        ///  function to get the list of Intellisense subobjects corresponding to the object
        /// this function actively sends the list of subobjects instead of waiting for it to come via the dll callback method
        /// this method filters columns by table and schema
        /// </summary>
        /// <param name="contextForRequest"></param>
        /// <param name="reqParameter"></param>
        /// <returns></returns>
        private async Task<List<CompletionItem>> FetchIntelliSenseMultipleObjectsAsync(IContext<List<CompletionItem>> contextForRequest, FetchMultipleObjectsRequestParameter reqParameter)
        {
            // Same flow as GetIntelliSenseSubObjectsAsync, but the whole request parameter is
            // handed to the cache overload.
            Logger.Log("Processing IntelliSense SubObjects Request",
                    StackTraceUtility.CurrentMethodName(),
                    StackTraceUtility.CurrentFileName(),
                    StackTraceUtility.CurrentLineNumber());

            try
            {

                // The cache overload receives the full FetchMultipleObjectsRequestParameter and
                // does its own filtering.
                var result = await GetMetadataForScript(reqParameter.URI).GetObjectsAsync(reqParameter);

                // The list goes to the client exactly as the cache produced it.
                await contextForRequest.SendResultAsync(result);

                Logger.Log("IntelliSenseSubObjects Request Processed",
                                        StackTraceUtility.CurrentMethodName(),
                                        StackTraceUtility.CurrentFileName(),
                                        StackTraceUtility.CurrentLineNumber());
            }
            catch (Exception exp)
            {
                // Exception reply first, then logging and the reconnect attempt.
                await contextForRequest.SendExceptionAsync(exp);
                LogExceptionAndCheckIfConnectionDropped(reqParameter.URI, exp);
            }

            // Returns null; the items were delivered through the context.
            return null;
        }

        /// <summary>
        /// function to get the list of Public Synonym Intellisense subobjects corresponding to the object
        /// this function actively sends the list of subobjects instead of waiting for it to come via the dll callback method
        /// </summary>
        /// <param name="contextForRequest"></param>
        /// <param name="reqParameter"></param>
        /// <returns></returns>
        private async Task<OracleSubObjectInfo> GetIntelliSensePublicSynonymSubObjectsAsync(IContext<OracleSubObjectInfo> contextForRequest, FetchSubObjectRequestParameter reqParameter)
        {
            Logger.Log("Processing IntelliSense Public Synonym subObjects Request",
                                StackTraceUtility.CurrentMethodName(),
                                StackTraceUtility.CurrentFileName(),
                                StackTraceUtility.CurrentLineNumber());
            try
            {
                // Sent as is, with an empty ObjectList and a default ObjectType, when the query
                // returns nothing or null.
                OracleSubObjectInfo publicSynonymSubObjects = new OracleSubObjectInfo();

                // Just like FetchObjectsAsync ==> but the query result is sent directly to the caller.
                var result = await GetMetadataForScript(reqParameter.URI).GetObjectsAsync(reqParameter.ObjectName,
                                                                                          reqParameter.ChildObjectName,
                                                                                          reqParameter.SchemaName,
                                                                                          reqParameter.ObjectType);

                // Convert result into a relevant struct and send back to the client.
                if (result != null && result.Count > 0)
                {
                    // The first result's ObjectType stands for the whole list. For results [A
                    // (type X), B (type Y)] the reply has ObjectType X and ObjectList [A, B].
                    publicSynonymSubObjects.ObjectType = result[0].ObjectType;
                    // Only names are copied, so the other CompletionItem fields do not reach the
                    // client.
                    result.ForEach(obj => publicSynonymSubObjects.ObjectList.Add(obj.Name));
                }

                // Always replies once on the success path, even when the result is empty.
                await contextForRequest.SendResultAsync(publicSynonymSubObjects);

                Logger.Log("IntelliSenseSubObjects Request Processed",
                                        StackTraceUtility.CurrentMethodName(),
                                        StackTraceUtility.CurrentFileName(),
                                        StackTraceUtility.CurrentLineNumber());
            }
            catch (Exception exp)
            {
                // Failure goes to the client, then through the connection-drop check.
                await contextForRequest.SendExceptionAsync(exp);
                LogExceptionAndCheckIfConnectionDropped(reqParameter.URI, exp);
            }

            // Return value unused; the reply was sent above.
            return null;
        }

        /// <summary>
        /// function to get the intellisense tokens at the requested position
        /// </summary>
        /// <param name="contextForRequest"></param>
        /// <param name="tokenRequest"></param>
        /// <returns></returns>
        private async Task<TokenRequestResponse> GetIntelliSenseTokensAsync(IContext<TokenRequestResponse> contextForRequest, TokenRequestParameter tokenRequest)
        {
            // Reads the caret's line from the workspace file. For non-method-parameter requests,
            // it extracts the surrounding statement and, if the parser accepts it, the aliases and
            // statement context. It then builds the token response from the file.
            try
            {
                // Assigned in both branches below before it is sent.
                TokenRequestResponse intellisenseTokenResponse;
                // Get the script file
                PLSQLScriptFile script = WorkspaceServiceInstance.Workspace.GetExistingFile(tokenRequest.URI);
                // FileLines is indexed directly by the request's Line, so the line number is used
                // as a zero-based index into the file.
                string scriptLine = script.FileLines[tokenRequest.Line];

                //Get the alias info and the statement context
                AliasInfo aliasInfo = null;
                // Falls back to the ALL context whenever parsing is skipped or invokeLSParser
                // declines the statement.
                StatementContext statementContext = (StatementContext)StatementContext.ALL;
                // Stays empty on the method-parameter path.
                string statement = string.Empty;
                // Null on the method-parameter path, which selects the default statement type and
                // subtype below.
                OracleSQLPlusISQLCommand statementCommand = null;
                // Method-parameter requests skip statement extraction, so aliasInfo stays null and
                // statementContext stays ALL.
                if (tokenRequest.Source != TokenSource.MethodParameter)
                {
                    //get the statement and iSqlCommand
                    (statement, statementCommand) = LanguageServerHost.Instance.ServiceRegistry.GetService<ScriptExecutionService.ScriptExecutionService>().getStatementAndCommand(tokenRequest.ScriptExecuteParams,
                                                                                                                                                           new StatementParseOptions() { AppendSemicolon = true  });

                    // Alias and context extraction runs only when invokeLSParser accepts the
                    // command and statement. It receives the caret line text and the command's
                    // start line so it can place the caret inside the statement.
                    if (oracleAutoCompletionHelper.invokeLSParser(statementCommand, statement))
                    {
                        (aliasInfo, statementContext) = oracleAutoCompletionHelper.getAliasesAndStamentContext(scriptLine, tokenRequest, statement, statementCommand.StartLine);
                    }
                }

                // Handles the case where the workspace has no file for the URI.
                if (script != null)
                {
                    // Passes no statement and offset -1, unlike GetStatementContextAsync, which
                    // passes the statement and a computed offset.
                    intellisenseTokenResponse = DocumentLangServiceInfo.GetTokens(script, tokenRequest, null, -1);
                    // Substitutes an empty AliasInfo, so the client never receives a null alias
                    // object.
                    intellisenseTokenResponse.AliasInfo = (aliasInfo == null ? new AliasInfo() : aliasInfo);
                    // Without a command (method-parameter path or no statement found), fixed
                    // default subtype and type values are reported.
                    intellisenseTokenResponse.StmtSubType = statementCommand == null ? OracleSQLPlusStmtSubType.SSPcESQLDML : statementCommand.StmtSubType;
                    intellisenseTokenResponse.StmtType = statementCommand == null ? OracleSQLPlusStmtType.SPTESQL : statementCommand.StmtType;
                    intellisenseTokenResponse.StmtContext = statementContext; // Useful when direct query execution is disabled. Current statement context as received from the SQL PLUS
                }
                else
                {
                    // Empty response for a file the workspace does not know.
                    intellisenseTokenResponse = new TokenRequestResponse();
                }

                // One reply per request on the success path.
                await contextForRequest.SendResultAsync(intellisenseTokenResponse);

                Logger.Log("GetIntelliSenseTokensAsync Request Processed",
                        StackTraceUtility.CurrentMethodName(),
                        StackTraceUtility.CurrentFileName(),
                        StackTraceUtility.CurrentLineNumber());
            }
            catch (Exception exp)
            {
                // Any failure, including an out-of-range line index, is logged and returned to the
                // client as an exception.
                Logger.Log(exp,
                    StackTraceUtility.CurrentMethodName(),
                    StackTraceUtility.CurrentFileName(),
                    StackTraceUtility.CurrentLineNumber());

                // Exception reply; the method still returns null.
                await contextForRequest.SendExceptionAsync(exp);
            }
            // The reply went through the context; null is the fixed return value.
            return null;
        }

        /// <summary>
        /// Handler for document close event
        /// </summary>
        /// <param name="fileClosed"></param>
        /// <returns></returns>
        public Task DocumentClosedNotificationProcessorAsync(PLSQLScriptFile fileClosed, IContext context)
        {
            // Publishes an empty diagnostics array for the closed file, replacing whatever was
            // last published for that URI.
            PublishDiagnostics(fileClosed.FileUri, new List<Diagnostic>());

            // Completes synchronously; the diagnostics send inside PublishDiagnostics is not
            // awaited.
            return Task.CompletedTask;
        }

        /// <summary>
        /// Handler for document open event
        /// </summary>
        /// <param name="fileClosed"></param>
        /// <returns></returns>
        public Task DocumentOpenNotificationProcessorAsync(PLSQLScriptFile fileClosed, IContext context)
        {
            // Same as the close handler: a newly opened file starts with an empty diagnostics
            // list.
            PublishDiagnostics(fileClosed.FileUri, new List<Diagnostic>());

            // Returns an already completed task.
            return Task.CompletedTask;
        }

        /// <summary>
        /// Send the diagnostic messages
        /// </summary>
        public void PublishDiagnostics(string docUri, List<Diagnostic> diagList)
        {
            // Created before the try so the finally block can always send it, even if filling it
            // fails.
            PublishDiagnosticParameters eventParams
                = new PublishDiagnosticParameters();

            // The event in the finally block goes out whether or not filling the parameters threw.
            // Its returned task is not awaited, so this method returns before the send completes.
            try
            {
                // The URI is set first, so even a failure during array conversion sends an event
                // that names the file.
                eventParams.Uri = docUri;

                // A null list is turned into an empty array, so Diagnostics is never null after
                // this block.
                if (diagList != null)
                {
                    eventParams.Diagnostics = diagList.ToArray();
                }
                else
                {
                    // Zero-length array for a null input list.
                    eventParams.Diagnostics = new Diagnostic[0];
                }
            }
            catch (Exception exp)
            {
                // Only logged; the finally block still sends whatever was filled in.
                Logger.Log(exp,
                    StackTraceUtility.CurrentMethodName(),
                    StackTraceUtility.CurrentFileName(),
                    StackTraceUtility.CurrentLineNumber());
            }
            finally
            {
                // Send diagnostic events
                HostingProviderService.SendEventToChannelAsync(PublishDiagnosticEvent.Event,
                                                                          eventParams);
            }
        }

        /// <summary>
        /// Function to get the information of the token, whether it is a part of identifier list or replace or create.
        /// This info is used later to decide for the intellisense suggestion list.
        /// </summary>
        /// <param name="parseContext"></param>
        /// <param name="line"></param>
        /// <param name="column"></param>
        /// <returns></returns>
        private (bool, bool) getInfoFromContext(OracleInternal.StatementsInfo.ParseContext parseContext, int line,int column)
        {
            // Returns (caret is on an identifier, caret is on REPLACE directly after
            // create_plsql). Both values are false unless the parse succeeded and the element
            // stack says otherwise.
            bool isInIdentifier = false;
            bool isOfReplaceOrCreate = false;
            try
            {
                // An unsuccessful parse returns (false, false). A null parseContext, left by a
                // failed parse in the caller, throws here and is caught, giving the same result.
                if (parseContext.Success)
                {
                    // The element stack for the statement-relative line and column; its top
                    // element is checked first.
                    Stack<StatementElement> elementStack = parseContext.GetStatementsElementContext(line, column);
                    // A null stack leaves element null and both flags false. An empty stack throws
                    // on Pop, and the catch turns that into (false, false).
                    StatementElement element = elementStack?.Pop();
                    if (element != null)
                    {
                        // Ordinal, case-sensitive comparison against the grammar symbol name.
                        isInIdentifier = string.Equals(element.Symbol, "identifier");
                        // Only a non-identifier REPLACE element leads to the second look below.
                        if (!isInIdentifier && string.Equals(element.Symbol, "'REPLACE'")) //'REPLACE' is also included in the synonym list.
                        {
                            // Fetch the element before REPLACE and if it is create_plsql then only go for the synonym list
                            element = elementStack?.Pop();
                            // The replace-or-create flag is set only when the next element down is
                            // create_plsql. A stack of [REPLACE, create_plsql] gives (false,
                            // true), and [REPLACE, other] gives (false, false).
                            isOfReplaceOrCreate = (element != null) && string.Equals(element.Symbol, "create_plsql");
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                // Any parser error is logged with its text, and the defaults are returned.
                Logger.Log($"getInfoFromContext failed: " + exp, StackTraceUtility.CurrentMethodName(),
                                                                 StackTraceUtility.CurrentFileName(),
                                                                 StackTraceUtility.CurrentLineNumber());
            }

            // The tuple feeds the IsIdentifier field and the decision to skip token lookup in
            // GetStatementContextAsync.
            return (isInIdentifier, isOfReplaceOrCreate);
        }

        /// <summary>
        /// Gets the cached metadata for the editor window
        /// </summary>
        /// <param name="fileUri"></param>
        /// <param name="create"></param>
        /// <returns></returns>
        private ScriptMetadataCache GetMetadataForScript(string fileUri, bool create = false)
        {
            // Logs on every call, including cache hits.
            Logger.Log("Get cached meta data file for a script file.", StackTraceUtility.CurrentMethodName(),
                                                                                 StackTraceUtility.CurrentFileName(),
                                                                                 StackTraceUtility.CurrentLineNumber());
            // Stays null when no cache exists and none is created, so callers must handle null.
            ScriptMetadataCache scriptMetaData = null;
            // The lookup and a possible insert run under one lock, so two callers cannot both
            // create a cache for the same URI.
            lock (metaDataMapLockObj)
            {
                // A direct hit on the URI wins over any explorer-editor mapping.
                if (ScriptMetaDataInfoMap.ContainsKey(fileUri))
                {
                    scriptMetaData = ScriptMetaDataInfoMap[fileUri];
                }
                else
                {
                    // The file uri passed could be the parent uri for object explorer editors.
                    // Try to find the editor subtask uri for object explorer editors.
                    Services.DataExplorer.DataExplorerService dataExpService = LanguageServerHost.Instance.ServiceRegistry.GetService<Services.DataExplorer.DataExplorerService>();
                    // For an object-explorer editor, the parent URI is mapped through
                    // ExplorerEditors, and the cache is looked up under the mapped URI.
                    if (dataExpService != null && dataExpService.ExplorerEditors.ContainsKey(fileUri))
                    {
                        var actualUri = dataExpService.ExplorerEditors[fileUri];
                        // Uses the mapped URI as the key; nothing is created on this path.
                        scriptMetaData = ScriptMetaDataInfoMap[actualUri];
                    }
                    else
                    {
                        // A cache is created only when the caller asks for it and the file is not
                        // marked disabled. A disabled file gets null and a warning.
                        if (create && IsFileLevelLangServEnabled(fileUri))
                        {
                            // A new, empty cache. Filling it is left to the caller, as
                            // InitializeLanguageServiceAsync does right after.
                            scriptMetaData = new ScriptMetadataCache();
                            // Add cannot collide here, because ContainsKey was false under the
                            // same lock.
                            ScriptMetaDataInfoMap.Add(fileUri, scriptMetaData);
                        }
                        else Logger.Warning("Could not find meta data for script file",
                                                             StackTraceUtility.CurrentMethodName(),
                                                             StackTraceUtility.CurrentFileName(),
                                                             StackTraceUtility.CurrentLineNumber());
                    }
                }
            }
            // Logs the retrieval whether or not a cache was found.
            Logger.Log("Retrieved cached meta data file for a script file.", StackTraceUtility.CurrentMethodName(),
                                                                                 StackTraceUtility.CurrentFileName(),
                                                                                 StackTraceUtility.CurrentLineNumber());
            // The cache instance, or null.
            return scriptMetaData;
        }

        /// <summary>
        /// processes the on connection notification
        /// </summary>
        /// <param name="connInfo"></param>
        /// <param name="ownerUri"></param>
        /// <param name="connectionUsagetype"></param>
        /// <param name="connSource"></param>
        /// <returns></returns>
        private async Task InitializeLanguageServiceOnConnectAsync(ConnectionProperties connInfo, string ownerUri, string connectionUsagetype, ConnectionSource connSource)
        {
            // Only a connection with usage type "Default" that comes from the Editor builds
            // intellisense; every other combination is ignored.
            if (connectionUsagetype == "Default" && connSource == ConnectionSource.Editor)
            {
                // Returns once the background build is started, not when it finishes.
                await InitializeLanguageServiceAsync(connInfo, ownerUri);
            }
        }

        /// <summary>
        /// initializes data in the language service to provide intellisense
        /// </summary>
        /// <param name="connInfo"></param>
        /// <param name="ownerUri"></param>
        /// <returns></returns>
        private async Task InitializeLanguageServiceAsync(ConnectionProperties connInfo, string ownerUri)
        {
            // Filled inside the background task from the connection manager's current user for the
            // URI.
            string connectedUser = string.Empty;

            // by default do not wait on this function being processed
            // as it doesn't need to be processed before a command is executed.
            Task langServicetask = Task.Run(async () =>
            {
                // All errors in the build are caught inside the task, so the task itself does not
                // fault from them.
                try
                {
                    // Logs the start of the background build.
                    Logger.Log(String.Format("Build meta data for intellisense when a connect request is received for file."),
                                                StackTraceUtility.CurrentMethodName(),
                                                StackTraceUtility.CurrentFileName(),
                                                StackTraceUtility.CurrentLineNumber());
                    // Clearing first cancels queries on any old cache and sends a clear event, so
                    // the build starts from an empty cache.
                    await ClearMetaDataForScriptAsync(ownerUri);

                    // Creates the cache under the lock. It returns null when the file's language
                    // service is disabled, and the build is then skipped.
                    ScriptMetadataCache metaDataCache = GetMetadataForScript(ownerUri, true);

                    // A null cache means the file is disabled or could not be registered, and only
                    // a warning is logged.
                    if (metaDataCache != null)
                    {
                        // find the connection service provider for the file
                        if (ConnectionManagerInstance != null)
                        {
                            // Get the connection in use for this file
                            DbConnection connection = await ConnectionManagerInstance.GetOrOpenConnectionAsync(ownerUri, "LanguageService");
                            // The cache keeps the "LanguageService" connection it will query
                            // through.
                            metaDataCache.Connection = connection;
                            
                            // The current user is passed into the build along with the connection
                            // and provider.
                            connectedUser = ConnectionManagerInstance.GetCurrentUser(ownerUri);
                            // The URI and hosting provider are passed too, so the build can tie
                            // its results to this file.
                            await  metaDataCache.BuildMetaDataForScriptFileAsync(connection, GetProvider(OracleDBProviderType.ODP), connectedUser, ownerUri, HostingProviderService);
                        }
                        else
                        {
                            // No connection manager means the empty cache stays registered but is
                            // never filled.
                            Logger.Warning(String.Format("Could not get Connection Service provider for the script."),
                                                            StackTraceUtility.CurrentMethodName(),
                                                            StackTraceUtility.CurrentFileName(),
                                                            StackTraceUtility.CurrentLineNumber());
                        }
                    }
                    else
                    {
                        // Reached when the file is disabled for the language service.
                        Logger.Warning(String.Format("Could not find meta data file for the script."),
                                                            StackTraceUtility.CurrentMethodName(),
                                                            StackTraceUtility.CurrentFileName(),
                                                            StackTraceUtility.CurrentLineNumber());
                    }
                }
                catch (Exception exp)
                {
                    // Failures go through the reconnect check, which may reopen the connection and
                    // ask the client to rebuild.
                    LogExceptionAndCheckIfConnectionDropped(ownerUri, exp);
                }
                finally
                {
                    // Logged whether the build succeeded, was skipped or failed.
                    Logger.Log(String.Format("Built Meta Data for Script file."),
                                            StackTraceUtility.CurrentMethodName(),
                                            StackTraceUtility.CurrentFileName(),
                                            StackTraceUtility.CurrentLineNumber());
                }
            });

            (langServicetask as Task).ContinueWithUpdatingTasksInProgress(Utils.RemoveFromTasksInProgress, m_languageServiceTasksInProgress, ownerUri, tasksInProgressLockObj, langServicetask);
            // The continuation removing the task is attached first, and the task is then recorded
            // under the URI. This lets the disconnect handler return it while it runs.
            Utils.AddToTasksInProgress(m_languageServiceTasksInProgress, ownerUri, langServicetask, tasksInProgressLockObj);

            // Returns without waiting for the build task.
            await Task.CompletedTask;
        }

        /// <summary>
        /// handler for the connection disconnected notification
        /// </summary>
        /// <param name="connInfo"></param>
        /// <param name="ownerUri"></param>
        /// <param name="connectionUsagetype"></param>
        /// <param name="sqlplusDisconnect"></param>
        /// <returns></returns>
        private async Task<List<Task>> ConnectionDisconnectingHandlerAsync(ConnectionProperties connInfo, string ownerUri, string connectionUsagetype, bool sqlplusDisconnect)
        {
            // Clearing happens before the task list is read, so queries in running builds are
            // cancelled before the caller gets the tasks.
            await ClearMetaDataForScriptAsync(ownerUri);

            // Returns the build tasks still listed for the URI, possibly none.
            return Utils.GetTasksInProgress(m_languageServiceTasksInProgress, ownerUri, tasksInProgressLockObj);
        }

        /// <summary>
        /// called when the script file is disconnected.
        /// </summary>
        /// <param name="ownerUri"></param>
        /// <returns></returns>
        private async Task ClearMetaDataForScriptAsync(string ownerUri)
        {
            // Logs before touching the map.
            Logger.Log(String.Format("Clearing meta data for File."),
                StackTraceUtility.CurrentMethodName(),
                StackTraceUtility.CurrentFileName(),
                StackTraceUtility.CurrentLineNumber());

            // The clear event at the end is sent even when no cache existed or the removal threw.
            try
            {
                // The cancel and the removal happen under the same lock, so no other caller can
                // fetch the cache between the two.
                lock (metaDataMapLockObj)
                {
                    // A URI without a cache skips straight to sending the clear event.
                    if (ScriptMetaDataInfoMap.ContainsKey(ownerUri))
                    {
                        ScriptMetadataCache script;
                        // Reads the cache so its running queries can be cancelled before it is
                        // dropped.
                        ScriptMetaDataInfoMap.TryGetValue(ownerUri, out script);

                        // A cache whose IntellisenseData is null is removed without cancelling
                        // anything.
                        if(script != null && script.IntellisenseData != null)
                        {
                            // Stops any database query still running for this cache.
                            script.IntellisenseData.CancelQueryExecution();
                        }
                        // After removal, lookups without create return null until a new connection
                        // builds a cache again.
                        ScriptMetaDataInfoMap.Remove(ownerUri);
                    }
                }

                // Completes synchronously; the lock cannot be held across an await.
                await Task.FromResult(0);

                Logger.Log("Cleared meta data for file",
                           StackTraceUtility.CurrentMethodName(),
                           StackTraceUtility.CurrentFileName(),
                           StackTraceUtility.CurrentLineNumber());
            }
            catch (Exception exception)
            {
                // Failures are logged only, and the clear event below is still sent.
                Logger.Log(exception,
                        StackTraceUtility.CurrentMethodName(),
                        StackTraceUtility.CurrentFileName(),
                        StackTraceUtility.CurrentLineNumber());
            }

            // Send language service cleared event
            await HostingProviderService.SendEventToChannelAsync(ClearIntelliSenseEvent.Event,
                                                                        new ClearIntelliSenseParameters() { Uri = ownerUri });

        }

        /// <summary>
        /// event handler for when a client sepcifies that they are rebuilds the intellisense
        /// </summary>
        /// <param name="eventContext"></param>
        /// <param name="rebuildParams"></param>
        /// <returns></returns>
        private async Task RebuildIntelliSenseEventProcessorAsync(IContext eventContext, RebuildIntelliSenseParameters rebuildParams)
        {
            // Set from the connection manager for the resolved owner URI before the build.
            string connectedUser = string.Empty;

            // The outer try catches failures of the Task.Run itself; the inner try covers the
            // rebuild work.
            try
            {
                // Logs the start of the rebuild.
                Logger.Log("Rebuilding intellisense for file.",
                                StackTraceUtility.CurrentMethodName(),
                                StackTraceUtility.CurrentFileName(),
                                StackTraceUtility.CurrentLineNumber());

                // Awaited, unlike the connect path, so this event handler ends only after the
                // rebuild finishes or fails.
                await Task.Run(async () =>
                {
                    // Errors in the rebuild body are handled here and do not reach the outer
                    // catch.
                    try
                    {
                        // Lookup only. A file without a cache is not rebuilt, and only a warning
                        // is logged.
                        ScriptMetadataCache scriptMetaData = GetMetadataForScript(rebuildParams.Uri);
 
                        if (scriptMetaData != null)
                        {
                            //Clear the register queries so that they do not cause problems when we get the results.
                            //which were stored using the previous object instance of Intellisense Cache
                            scriptMetaData.IntellisenseData.ClearIntelliseFechRequestList();

                            // Stops queries of the old cache before it is filled again.
                            scriptMetaData.IntellisenseData.CancelQueryExecution();

                            // The client is told to drop its entries before the new fetch starts.
                            await HostingProviderService.SendEventToChannelAsync(ClearIntelliSenseEvent.Event, new ClearIntelliSenseParameters() { Uri = rebuildParams.Uri });

                            // Get the connection to use
                            if (ConnectionManagerInstance != null)
                            {
                                // Defaults to the event's URI and is replaced only for
                                // object-explorer editors.
                                string ownerUri = rebuildParams.Uri;

                                Services.DataExplorer.DataExplorerService dataExpService = LanguageServerHost.Instance.ServiceRegistry.GetService<Services.DataExplorer.DataExplorerService>();
                                // Explorer editors resolve to their mapped URI for the connection
                                // and user lookups.
                                if(dataExpService != null && dataExpService.ExplorerEditors.ContainsKey(rebuildParams.Uri))
                                {
                                    // Only the connection lookup uses this mapped URI.
                                    ownerUri = dataExpService.ExplorerEditors[rebuildParams.Uri];
                                }

                                // Gets or opens the "LanguageService" connection for the resolved
                                // URI.
                                DbConnection connection = await ConnectionManagerInstance.GetOrOpenConnectionAsync(ownerUri, 
                                                                                                            "LanguageService");
                                // The same cache instance is refilled; it is not replaced in the
                                // map.
                                scriptMetaData.Connection = connection;
                                // User for the resolved URI, passed into the build below.
                                connectedUser = ConnectionManagerInstance.GetCurrentUser(ownerUri);

                                // The build is keyed to the event's URI, not the resolved owner
                                // URI.
                                await scriptMetaData.BuildMetaDataForScriptFileAsync(connection, ConnectionServiceProvider.GetProvider(OracleDBProviderType.ODP), connectedUser, rebuildParams.Uri, HostingProviderService);
                            }
                            else
                            {
                                // Without the connection manager, the cache stays cleared and is
                                // not refilled.
                                Logger.Warning("Could not get Connection Service provider for the script.",
                                        StackTraceUtility.CurrentMethodName(),
                                        StackTraceUtility.CurrentFileName(),
                                        StackTraceUtility.CurrentLineNumber());
                            }
                        }
                        else
                        {
                            // Reached when no cache exists for the URI, including disabled files.
                            Logger.Warning("Could not find script meta data for file",
                                             StackTraceUtility.CurrentMethodName(),
                                             StackTraceUtility.CurrentFileName(),
                                             StackTraceUtility.CurrentLineNumber());
                        }
                    }
                    catch (Exception exp)
                    {
                        // Rebuild failures trigger the reconnect check for the event's URI.
                        LogExceptionAndCheckIfConnectionDropped(rebuildParams.Uri, exp);
                    }
                });
            }
            catch (Exception exp)
            {
                // Reached only if Task.Run itself fails outside the inner try.
                LogExceptionAndCheckIfConnectionDropped(rebuildParams.Uri, exp);
            }
            finally
            {
                // Logged in every case, including failures.
                Logger.Log("Finished Rebuilding intellisense",
                                StackTraceUtility.CurrentMethodName(),
                                StackTraceUtility.CurrentFileName(),
                                StackTraceUtility.CurrentLineNumber());
            }
        }

        /// <summary>
        /// Function checks the language service flavor being set for the requested uri .
        /// We provide language services only for Oracle; there for any other file type we just clear the intellisense data 
        /// cached for the uri and stop doing any intellisense fetches based on it.
        /// </summary>
        /// <param name="eventContext"></param>
        /// <param name="flavChangedParameter"></param>
        /// <returns></returns>
        public async Task DidChangeLanguageFlavorNotificationProcessorAsync(IContext eventContext, DidChangeLangServiceParameters flavChangedParameter)
        {
            // Errors, including failed parameter checks, are only logged, and the finally log
            // still runs.
            try
            {
                // Validates the parameter object and its uri before they are used.
                Validator.IsParamNotNull(nameof(flavChangedParameter), flavChangedParameter);
                Validator.IsParamNotNull(nameof(flavChangedParameter), flavChangedParameter.uri);

                // Logs the file whose language flavor changed.
                Logger.Log("Process languager service change event for a file " + flavChangedParameter.uri,
                            StackTraceUtility.CurrentMethodName(),
                            StackTraceUtility.CurrentFileName(),
                            StackTraceUtility.CurrentLineNumber());

                // Both strings are compared ignoring case, so language "OracleSQL" with service
                // "oracle" enables the language service.
                if (String.Equals("oraclesql", flavChangedParameter.language, StringComparison.OrdinalIgnoreCase) &&
                    String.Equals("Oracle", flavChangedParameter.langServiceChosen, StringComparison.OrdinalIgnoreCase))
                {
                    // The fetch runs only if the URI had been disabled. A file that was already
                    // enabled gets no new fetch from this event.
                    if (langserviceDisabledUri.TryRemove(flavChangedParameter.uri, out bool removedValue))
                    {
                        // Builds a cache only when none exists and the connection manager knows a
                        // connection for the URI.
                        await FetchIntelliSenseForConnection(flavChangedParameter.uri);
                    }
                }
                else
                {
                    // Marks the URI disabled. The update function returns true, so repeated
                    // non-Oracle events keep the value true.
                    langserviceDisabledUri.AddOrUpdate(flavChangedParameter.uri, true,
                              (uri, oldValue) =>
                              {
                                  return true;
                              }
                    );
                    // With the cache removed and the URI disabled, GetMetadataForScript will not
                    // create a new cache for this file.
                    await ClearMetaDataForScriptAsync(flavChangedParameter.uri);
                }

                // Completes synchronously.
                await Task.FromResult(0);
            }
            catch (Exception e)
            {
                // Logs any failure without replying to the client.
                Logger.Log(e,
                   StackTraceUtility.CurrentMethodName(),
                   StackTraceUtility.CurrentFileName(), 
                   StackTraceUtility.CurrentLineNumber());
            }
            finally
            {                
                // Logs completion in every case.
                Logger.Log("Finished processing languager service change event for a file " + flavChangedParameter.uri,
                            StackTraceUtility.CurrentMethodName(), 
                            StackTraceUtility.CurrentFileName(),
                            StackTraceUtility.CurrentLineNumber());
            }
        }

        /// <summary>
        /// Returns if the language service is enabled for a file or not.
        /// </summary>
        /// <param name="uri"></param>
        /// <returns></returns>
        public virtual bool IsFileLevelLangServEnabled(string uri)
        {
            // A URI that was never marked leaves flavorChosen false, so unknown files count as
            // enabled. For example, a new URI returns true, while a URI switched to a non-Oracle
            // flavor returns false.
            langserviceDisabledUri.TryGetValue(uri, out bool flavorChosen);

            // Only a true flag disables a file; absent and false both mean enabled.
            return !flavorChosen;
        }

        /// <summary>
        /// Handler for configuration change event that updates the intellisense settings
        /// </summary>
        /// <param name="newConfig"></param>
        /// <param name="oldConfig"></param>
        /// <returns></returns>
        public async Task ConfigurationChangedNotificationProcessorAsync(OracleLangServerSettings newConfig, OracleLangServerSettings oldConfig, IContext context)
        {
            // Logs receipt of the configuration change.
            Logger.Log("process the configuration change event received from client",
                            StackTraceUtility.CurrentMethodName(),
                            StackTraceUtility.CurrentFileName(),
                            StackTraceUtility.CurrentLineNumber());

            try
            {
                bool isIntelliSenseConfigChanged = oldConfig.OracleLangServerSettingValues.Intellisense.Enable !=
                    newConfig.OracleLangServerSettingValues.Intellisense.Enable;


                // Only the intellisense section of the new settings is applied to the ServerConfig
                // singleton; nothing is rebuilt here.
                ServerConfig.Instance.Intellisense.UpdateSettings(newConfig.OracleLangServerSettingValues.Intellisense);

                // Completes synchronously.
                await Task.FromResult(true);
            }
            catch (Exception exception)
            {
                // Failures, such as a missing settings section, are logged and sent back through
                // the context.
                Logger.Log(exception,
                    StackTraceUtility.CurrentMethodName(),
                    StackTraceUtility.CurrentFileName(),
                    StackTraceUtility.CurrentLineNumber());

                // Exception reply to the client for the failed update.
                await context.SendExceptionAsync(exception);
            }
            finally
            {
                // Logged whether or not the update succeeded.
                Logger.Log("Configuration change event processed",
                            StackTraceUtility.CurrentMethodName(),
                            StackTraceUtility.CurrentFileName(),
                            StackTraceUtility.CurrentLineNumber());
            }
        }

        /// <summary>
        /// Triggers when the language server log exception during database operations
        /// </summary>
        /// <param name="ownerUri"></param>
        /// <param name="exception"></param>
        private void LogExceptionAndCheckIfConnectionDropped(string ownerUri, Exception exception)
        {
            // The whole body is wrapped in a try, so this helper, which is called from catch
            // blocks, does not throw back into them.
            try
            {
                Logger.Log("LogExceptionAndCheckIfConnectionDropped - Error on fetching IntelliSense data.",
                                StackTraceUtility.CurrentMethodName(),
                                StackTraceUtility.CurrentFileName(),
                                StackTraceUtility.CurrentLineNumber());

                // Stays null if the connection manager has no entry or no "LanguageService"
                // connection for the URI.
                DbConnection connection = null;

                // Filled by TryFindConnection when the URI has a known connection.
                OracleConnectionInfoStorage connectionStorage;

                // Looks up the same "LanguageService" connection type that the build paths open
                // through GetOrOpenConnectionAsync.
                if (ConnectionManagerInstance.TryFindConnection(ownerUri, out connectionStorage))
                {
                    // Picks out the connection of that type, if one exists.
                    connectionStorage.GetAConnectionBasedOnType("LanguageService", out connection);
                }

                // With no connection there is no reconnect attempt, and only this message is
                // logged, not the original exception.
                if (connection == null)
                {
                    Logger.Log("Cannot try to reconnect as Connection is NULL",
                                        StackTraceUtility.CurrentMethodName(),
                                        StackTraceUtility.CurrentFileName(),
                                        StackTraceUtility.CurrentLineNumber());
                }
                else if (!(exception is ConnectionReconnectFailedException)
                  && Utils.IsConnectionLost(connection, GetProvider(OracleDBProviderType.ODP), exception))
                {

                    // A reconnect is tried only when the error is not a
                    // ConnectionReconnectFailedException and Utils.IsConnectionLost reports the
                    // connection as lost.
                    Logger.Log("Connection is disconnected or closed. Trying to reconnect.",
                                         StackTraceUtility.CurrentMethodName(),
                                         StackTraceUtility.CurrentFileName(),
                                         StackTraceUtility.CurrentLineNumber());


                    // Try to reconnect
                    bool reconnectSucceded = false;

                    // Open is synchronous, so this helper blocks the caller until it succeeds or
                    // fails.
                    try
                    {
                        connection.Open();
                        // Success means Open returned and the state reads Open.
                        if (connection.State == System.Data.ConnectionState.Open)
                        {
                            reconnectSucceded = true;
                        }
                    }
                    catch (Exception exp)
                    {
                        // A failed Open is logged, and the connection is then reported as
                        // disconnected below.
                        Logger.Log("Error on reconnecting connection.",
                                            StackTraceUtility.CurrentMethodName(),
                                            StackTraceUtility.CurrentFileName(),
                                            StackTraceUtility.CurrentLineNumber());

                        // Logs the exception from the failed Open.
                        Logger.Log(exp,
                                             StackTraceUtility.CurrentMethodName(),
                                             StackTraceUtility.CurrentFileName(),
                                             StackTraceUtility.CurrentLineNumber());

                    }

                    // A failed reconnect hands the URI to OnDbDisconnect with false as its second
                    // argument.
                    if (reconnectSucceded == false)
                    {
                        Logger.Log("Reconnect failed. Updating connection as disconnected.",
                                            StackTraceUtility.CurrentMethodName(),
                                            StackTraceUtility.CurrentFileName(),
                                            StackTraceUtility.CurrentLineNumber());

                        // Reconnect failed. Mark connection as disconnected.
                        ConnectionManagerInstance.OnDbDisconnect(ownerUri, false);
                    }
                    else
                    {
                        // A successful reconnect sends the event below for this owner URI.
                        Logger.Log("Reconnect succeeded. Intiating rebuild of intellisense.",
                                          StackTraceUtility.CurrentMethodName(),
                                          StackTraceUtility.CurrentFileName(),
                                          StackTraceUtility.CurrentLineNumber());

                        //Reconnect succeeded. Rebuild the intellisense.
                        // As the rebuild is triggered from asynchronous paths, send event to client to trigger the actual rebuild.
                        HostingProviderService.SendEventToChannelAsync(rebuildIntelliSenseOnReconnectEvent.Event,
                                                                        new rebuildIntelliSenseOnReconnectEventParams()
                                                                        {
                                                                            OwnerUri = ownerUri
                                                                        });
                    }

                }
                else
                {
                    // Errors that are not connection loss, or that are
                    // ConnectionReconnectFailedException, are only logged.
                    Logger.Log(exception,
                                    StackTraceUtility.CurrentMethodName(),
                                    StackTraceUtility.CurrentFileName(),
                                    StackTraceUtility.CurrentLineNumber());
                }
            }
            catch (Exception exp)
            {
                // Any error inside this helper, including from the reconnect path, is logged and
                // kept from reaching the caller.
                Logger.Log("Error on reconnect and rebuild of IntelliSense.",
                                StackTraceUtility.CurrentMethodName(),
                                StackTraceUtility.CurrentFileName(),
                                StackTraceUtility.CurrentLineNumber());

                // Logs the exception that stopped the helper.
                Logger.Log(exp,
                                StackTraceUtility.CurrentMethodName(),
                                StackTraceUtility.CurrentFileName(),
                                StackTraceUtility.CurrentLineNumber());
            }
        }

        /// <summary>
        /// Perform Intellisense rebuild procedure for a connection
        /// </summary>
        /// <param name="connUri"></param>
        /// <returns></returns>
        internal async Task FetchIntelliSenseForConnection(string connUri)
        {
            /**
             * In case Intellisense fetch is being executed for an object being explored;
             * we do not want to perform Intellisense fetch for it since it can be quite expensive.
             * Hence we check if language server has already info for the uri, which infers that fetch has be executed for it already.
             */

            // Get the meta data cache, fetch only if none exists
            if (GetMetadataForScript(connUri, false) == null)
            {
                // Filled by TryFindConnection. A URI the connection manager does not know ends the
                // method without a fetch.
                OracleConnectionInfoStorage connectionStorage;

                // Find if the user can get connected
                if (ConnectionManagerInstance.TryFindConnection(connUri, out connectionStorage))
                {
                    // Perform the intellisense fetch for the uri
                    await InitializeLanguageServiceAsync(connectionStorage.ConnectionProperties,
                                                          connUri);
                }
            }
        }
    }
}
