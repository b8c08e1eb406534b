/*
 * Answers two symbol requests by parsing PL/SQL source with an SQL*Plus script parser and
 * returning the symbol list through the request context. SymbolInformationRequestHandler reads an
 * open document's text from the workspace and parses it without a database connection.
 * CodeObjectSymbolsRequestHandler opens a connection for the owner URI, loads a stored object's
 * source from the database and parses that. Each handler starts its work with Task.Run, does not
 * await it and returns null at once, so the result or error arrives later through SendResultAsync
 * or SendExceptionAsync.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;
using Oracle.Management.Omo;
using Oracle.Tools.Shared.DataModel;
using Oracle.VsDevTools.ManagedSqlPlus;
using ZalraNia.Contract;
using ZalraNia.Infrastructure;
using ZalraNia.Localization;
using ZalraNia.ManagedSqlPlus;
using ZalraNia.Services.CodeNavigation.Contracts;
using ZalraNia.Services.ConnectionManager;
using ZalraNia.Services.DataExplorer;
using ZalraNia.Services.ScriptExecutionService.Contracts;
using ZalraNia.Services.Workspace;
using ZalraNia.Services.Workspace.Contracts;
using ZalraNia.Utilities;
using System.IO;

namespace ZalraNia.Services.CodeNavigation
{
    internal class CodeNavigationService : IHostedService
    {
        public ICommunicationManager HostingProviderService { get; private set; }
        /// <summary>
        /// Resolved in Initialize and read by SymbolInformationRequestHandler to find the
        /// document's current text.
        /// </summary>
        private WorkspaceService WorkspaceServiceInstance;

        public override void Initialize(ICommunicationManager hostingProvider)
        {
            this.HostingProviderService = hostingProvider;
            hostingProvider.AddRequestHandler(SymbolInformationRequest.Type, SymbolInformationRequestHandler, isParallelProcessingSupported: true);
            hostingProvider.AddRequestHandler(CodeObjectSymbolsRequest.Type, CodeObjectSymbolsRequestHandler, isParallelProcessingSupported: true);
            WorkspaceServiceInstance = Factory.GetServiceRegistry().GetService<WorkspaceService>();
        }

        /// <summary>
        /// Handles Symbol Information Request for Code object like Procedure/package etc
        /// </summary>
        /// <param name="context"></param>
        /// <param name="requestParams"></param>
        /// <returns></returns>
        private async Task<List<SymbolInformationResponse>> CodeObjectSymbolsRequestHandler(IContext<List<SymbolInformationResponse>> context, CodeObjectSymbolsRequestParam requestParams)
        {
            // Not awaited: the handler returns before this work ends, and the finally block below
            // reports every outcome through context.
            Task.Run(async () =>
            {
                DbConnection connection = null;
                DbProvider dbProvider = null;
                // Starts as true so that a null or unopened connection, which skips the parse, is
                // reported as a not-connected error.
                bool connectionLost = true;
                string source = string.Empty;
                List<SymbolInformationResponse> sourceSymbols = new List<SymbolInformationResponse>();
                try
                {
                    Logger.Log($"Collecting Symbol information for object {requestParams.ObjectName}", nameof(CodeObjectSymbolsRequestHandler));
                    dbProvider = ConnectionServiceProvider.GetProvider(OracleDBProviderType.ODPNET);
                    ConnectionServiceProvider connectionService = LanguageServerHost.Instance.ServiceRegistry.GetService<ConnectionServiceProvider>();
                    // Reuses or opens the connection held for the owner URI under the name
                    // "Default".
                    connection = await connectionService.GetOrOpenConnectionAsync(requestParams.OwnerUri, "Default");
                    if ((connection != null) && (connection.State == ConnectionState.Open))
                    {
                        connectionLost = false;
                        string connectedSchema = connectionService.GetCurrentUser(requestParams.OwnerUri);

                        source = CodeObjectUtilities.GetSourceFromDB(requestParams.ObjectType, requestParams.ObjectName,
                            requestParams.ObjectSchema, connection, dbProvider, connectedSchema);

                        // Parser for source text
                        OracleSQLPlusIntegrator integrator = new OracleSQLPlusIntegrator(HostingProviderService, new ScriptExecutionRequestParams() { OwnerUri = requestParams.OwnerUri });
                        // The session receives the open connection and provider, unlike the
                        // document handler, which passes no connection.
                        integrator.InitializeSQLPlusSession(connection, dbProvider, null, null, null, null, null, true, null);
                        OracleSQLPlusIScriptParser sqlPlusParser = new OracleSQLPlusScriptParser(source, integrator.session, WorkingMode.Parse, ScriptSourceType.Text);
                        sourceSymbols = sqlPlusParser.SymbolParse(source);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Log(ex, nameof(CodeObjectSymbolsRequestHandler));
                    // Decides what the finally block sends: a not-connected error if the
                    // connection is judged lost, otherwise the list, which stays empty when the
                    // failure happened before parsing.
                    connectionLost = Utils.IsConnectionLost(connection, dbProvider, ex);
                }
                finally
                {
                    // Exactly one response goes out per request, chosen by connectionLost.
                    if (connectionLost)
                    {
                        await context.SendExceptionAsync(new DataExplorerException(DataExplorerExceptionCodes.Error_NotConnectedToOracle,
                            LocalizedResources.CouldnotFindConnection));
                    }
                    else
                    {
                        await context.SendResultAsync(sourceSymbols);
                    }
                }
            });

            // Runs right after the work is scheduled, not after the background task has sent its
            // result.
            Logger.Log($"Symbol Information request for object processed.", nameof(CodeObjectSymbolsRequestHandler));
            await Task.CompletedTask;
            // The client gets its answer from SendResultAsync or SendExceptionAsync, so this
            // return value carries no symbols.
            return null;
        }

        /// <summary>
        /// Handles Symbol Information Request for a document
        /// </summary>
        /// <param name="context">request context</param>
        /// <param name="symbolParam">symbol param</param>
        /// <returns></returns>
        private async Task<List<SymbolInformationResponse>> SymbolInformationRequestHandler(IContext<List<SymbolInformationResponse>> context, SymbolInformationRequestParam symbolParam)
        {
            Task.Run(async () =>
            {
                try
                {
                    Logger.Log($"Collecting Symbol information for document {symbolParam.OwnerUri}", nameof(SymbolInformationRequestHandler));

                    // Get the script from the workspace
                    string source = null;
                    PLSQLScriptFile file = WorkspaceServiceInstance.Workspace.GetExistingFile(symbolParam.OwnerUri);
                    // If the URI is not a file in the workspace, source stays null and is still
                    // handed to the parser; any exception that follows goes to the client.
                    if (file != null)
                    {
                        source = file.Contents;
                    }

                    // script execution params
                    ScriptExecutionRequestParams reqParams = new ScriptExecutionRequestParams() { OwnerUri = symbolParam.OwnerUri };
                    // parse "source"
                    OracleSQLPlusIntegrator integrator = new OracleSQLPlusIntegrator(HostingProviderService, reqParams);
                    DbProvider dbProvider = ConnectionServiceProvider.GetProvider(OracleDBProviderType.ODPNET);
                    // Converts the URI to a local file path, whose directory and full path are
                    // then given to the session as the script location.
                    ScriptPathResolvedAttributes pathAttributes = PathUtils.SimplifyFileURItoPath(symbolParam.OwnerUri);
                    string scriptDir = Path.GetDirectoryName(pathAttributes.LocalFilePath);
                    // No connection is passed here, so the parse works only from the document
                    // text.
                    integrator.InitializeSQLPlusSession(null, dbProvider, null, null, null, scriptDir, pathAttributes.LocalFilePath, true, null);
                    OracleSQLPlusIScriptParser sqlPlusParser = new OracleSQLPlusScriptParser(source, integrator.session, WorkingMode.Parse, ScriptSourceType.Text);
                    List<SymbolInformationResponse> sourceSymbols = sqlPlusParser.SymbolParse(source);

                    await context.SendResultAsync(sourceSymbols);
                }
                catch (Exception ex)
                {
                    Logger.Log(ex, nameof(SymbolInformationRequestHandler));
                    // Any failure, such as a bad URI or a parse error, is logged and returned to
                    // the client as an exception.
                    await context.SendExceptionAsync(ex);
                }
            });
            Logger.Log($"Symbol Information request processed.", nameof(SymbolInformationRequestHandler));
            await Task.CompletedTask;
            return null;
        }
    }
}
