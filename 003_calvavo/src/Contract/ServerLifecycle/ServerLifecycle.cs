namespace ZalraNia.Contract.ServerLifecycle
{
    /// <summary>
    /// The first request of a client.
    /// </summary>
    public class InitializeRequest
    {
        /// <summary>
        /// The string is the method name this request carries on the wire, and incoming requests
        /// are matched by it.
        /// </summary>
        public static readonly RequestStronglyTyped<InitializeParams, InitializeResult> Type =
            RequestStronglyTyped<InitializeParams, InitializeResult>.GetInstance("initialize");
    }

    public class InitializeParams
    {
        /// <summary>
        /// The folder open in the editor, if any.
        /// </summary>
        public string RootUri { get; set; }
    }

    public class InitializeResult
    {
        public ServerCapabilities Capabilities { get; set; }
    }

    public class ServerCapabilities
    {
        /// <summary>
        /// Tells the client how it should send document edits; the choice is one of the
        /// TextDocumentSyncKind values below.
        /// </summary>
        public TextDocumentSyncKind TextDocumentSync { get; set; }
    }

    /// <summary>
    /// How the client sends document changes: 2 = only the changed ranges.
    /// </summary>
    public enum TextDocumentSyncKind
    {
        /// <summary>
        /// The values are set explicitly, and the summary above relies on Incremental being 2, so
        /// do not renumber them.
        /// </summary>
        None = 0,
        Full = 1,
        Incremental = 2
    }

    /// <summary>
    /// Asks the server to get ready to exit; the answer is null.
    /// </summary>
    public class ShutdownRequest
    {
        /// <summary>
        /// Both sides are object because the request has no typed parameters and no typed result.
        /// </summary>
        public static readonly RequestStronglyTyped<object, object> Type =
            RequestStronglyTyped<object, object>.GetInstance("shutdown");
    }

    /// <summary>
    /// Tells the server to exit.
    /// </summary>
    public class ExitEvent
    {
        /// <summary>
        /// This is an event, not a request, so no response is awaited.
        /// </summary>
        public static readonly EventStronglyTyped<object> Type = EventStronglyTyped<object>.GetInstance("exit");
    }
}
