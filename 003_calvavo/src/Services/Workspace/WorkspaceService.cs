using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ZalraNia.Contract;
using ZalraNia.Contract.ServerLifecycle;
using ZalraNia.Infrastructure;
using ZalraNia.Services.Workspace.Contracts;
using ZalraNia.Utilities;

namespace ZalraNia.Services.Workspace
{
    /// <summary>
    /// Keeps the documents open in the editor and the settings of the client, tells the other services
    /// when they change, and answers the lifecycle of the client (initialize, shutdown, exit).
    /// </summary>
    public class WorkspaceService : IHostedService
    {
        public delegate Task WorkSpaceConfigChangeCallbackDelegate(OracleLangServerSettings newConfig, OracleLangServerSettings oldConfig, IContext context);

        public delegate Task TextDocCallbackDelegate(PLSQLScriptFile scriptFile, IContext context);

        private readonly List<WorkSpaceConfigChangeCallbackDelegate> configChangeCallbacks = new List<WorkSpaceConfigChangeCallbackDelegate>();
        private readonly List<TextDocCallbackDelegate> textDocOpenCallbacks = new List<TextDocCallbackDelegate>();
        private readonly List<TextDocCallbackDelegate> textDocCloseCallbacks = new List<TextDocCallbackDelegate>();

        private ICommunicationManager HostingProviderService { get; set; }

        /// <summary>
        /// The documents open in the editor.
        /// </summary>
        public Workspace Workspace { get; } = new Workspace();

        /// <summary>
        /// The settings last received from the client.
        /// </summary>
        public OracleLangServerSettings CurrentSettings { get; private set; } = new OracleLangServerSettings() { OracleLangServerSettingValues = new OracleLangServerSettingsValues() };

        /// <summary>
        /// Set once the client has sent shutdown; an exit without it is an error exit.
        /// </summary>
        public bool ShutdownRequested { get; private set; }

        public override void Initialize(ICommunicationManager hostingProvider)
        {
            // Set before any handler is added, so the exit handler always has the provider to
            // stop.
            HostingProviderService = hostingProvider;
            hostingProvider.AddRequestHandler(InitializeRequest.Type, InitializeRequestProcessorAsync);
            hostingProvider.AddRequestHandler(ShutdownRequest.Type, ShutdownRequestProcessorAsync);
            hostingProvider.AddEventListenerHandler(ExitEvent.Type, ExitEventProcessorAsync);
            hostingProvider.AddEventListenerHandler(DidOpenTextDocumentNotification.Type, DidOpenTextDocumentProcessorAsync);
            hostingProvider.AddEventListenerHandler(DidChangeTextDocumentNotification.Type, DidChangeTextDocumentProcessorAsync);
            hostingProvider.AddEventListenerHandler(DidCloseTextDocumentNotification.Type, DidCloseTextDocumentProcessorAsync);
            hostingProvider.AddEventListenerHandler(DidChangeConfigurationNotification.Type, DidChangeConfigurationProcessorAsync);
        }

        public void RegisterConfigChangeCallback(WorkSpaceConfigChangeCallbackDelegate callback)
        {
            configChangeCallbacks.Add(callback);
        }

        public void RegisterTextDocOpenCallback(TextDocCallbackDelegate callback)
        {
            textDocOpenCallbacks.Add(callback);
        }

        public void RegisterTextDocCloseCallback(TextDocCallbackDelegate callback)
        {
            textDocCloseCallbacks.Add(callback);
        }

        private Task<InitializeResult> InitializeRequestProcessorAsync(IContext<InitializeResult> context, InitializeParams initializeParams)
        {
            if (!string.IsNullOrEmpty(initializeParams?.RootUri))
            {
                // Set only when a root is sent; otherwise WorkspacePath keeps its previous value.
                Workspace.WorkspacePath = PathUtils.SimplifyFileURItoPath(initializeParams.RootUri).LocalFilePath;
            }
            InitializeResult result = new InitializeResult()
            {
                Capabilities = new ServerCapabilities() { TextDocumentSync = TextDocumentSyncKind.Incremental }
            };
            return SendResultAsync(context, result);
        }

        private Task<object> ShutdownRequestProcessorAsync(IContext<object> context, object shutdownParams)
        {
            Logger.Log("Shutdown requested");
            ShutdownRequested = true;
            return SendResultAsync<object>(context, null);
        }

        private async Task ExitEventProcessorAsync(IContext context, object exitParams)
        {
            Logger.Log("Exit requested");
            // The exit code is 0 only when shutdown came first.
            Environment.ExitCode = ShutdownRequested ? 0 : 1;
            // leave the reader thread this event came on before stopping it
            await Task.Yield();
            // After this, no further messages are read.
            await HostingProviderService.StopAsync();
        }

        private async Task DidOpenTextDocumentProcessorAsync(IContext context, DidOpenTextDocumentParams openParams)
        {
            // The sent text is the initial buffer, so a non-null text means the disk is not read.
            PLSQLScriptFile file = Workspace.AddFileToWorkspaceIfNeeded(openParams.TextDocument.Uri, openParams.TextDocument.Text);
            if (file != null)
            {
                // a document opened again comes with its current text
                file.ApplyChange(new TextDocumentContentChangeEvent() { Text = openParams.TextDocument.Text });
                // Open callbacks run only when the URI has a supported scheme, because otherwise
                // no file is returned.
                await InvokeCallbacksAsync(textDocOpenCallbacks, file, context);
            }
        }

        private Task DidChangeTextDocumentProcessorAsync(IContext context, DidChangeTextDocumentParams changeParams)
        {
            // Changes for a document that is not open are dropped. No callbacks run on change.
            PLSQLScriptFile file = Workspace.GetExistingFile(changeParams.TextDocument.Uri);
            if (file != null && changeParams.ContentChanges != null)
            {
                foreach (TextDocumentContentChangeEvent change in changeParams.ContentChanges)
                {
                    file.ApplyChange(change);
                }
            }
            return Task.CompletedTask;
        }

        private async Task DidCloseTextDocumentProcessorAsync(IContext context, DidCloseTextDocumentParams closeParams)
        {
            PLSQLScriptFile file = Workspace.GetExistingFile(closeParams.TextDocument.Uri);
            if (file != null)
            {
                // The file leaves the workspace before the close callbacks run. The callbacks
                // still get the file with its text, but a lookup by its URI finds nothing.
                Workspace.CloseFile(file);
                await InvokeCallbacksAsync(textDocCloseCallbacks, file, context);
            }
        }

        private async Task DidChangeConfigurationProcessorAsync(IContext context, DidChangeConfigurationParams configParams)
        {
            // Settings without values are ignored, so CurrentSettings never loses its values
            // object.
            if (configParams?.Settings?.OracleLangServerSettingValues == null)
            {
                return;
            }
            OracleLangServerSettings oldSettings = CurrentSettings;
            CurrentSettings = configParams.Settings;
            // The copy lets a callback register others without breaking the loop. Callbacks run
            // one after another in registration order. A failing one is logged and the rest still
            // run.
            foreach (WorkSpaceConfigChangeCallbackDelegate callback in configChangeCallbacks.ToArray())
            {
                try
                {
                    await callback(CurrentSettings, oldSettings, context);
                }
                catch (Exception e)
                {
                    Logger.Log(e, nameof(DidChangeConfigurationProcessorAsync));
                }
            }
        }

        private static async Task InvokeCallbacksAsync(List<TextDocCallbackDelegate> callbacks, PLSQLScriptFile file, IContext context)
        {
            // The same snapshot and error rules apply as for configuration callbacks: a throwing
            // callback never stops the others.
            foreach (TextDocCallbackDelegate callback in callbacks.ToArray())
            {
                try
                {
                    await callback(file, context);
                }
                catch (Exception e)
                {
                    Logger.Log(e, nameof(InvokeCallbacksAsync));
                }
            }
        }

        private static async Task<TResult> SendResultAsync<TResult>(IContext<TResult> context, TResult result)
        {
            // The response is sent before the handler's task completes with the same value.
            await context.SendResultAsync(result);
            return result;
        }
    }
}
