using ZalraNia.Contract;

namespace ZalraNia.Services.Workspace.Contracts
{
    public class TextDocumentIdentifier
    {
        public string Uri { get; set; }
    }

    public class TextDocumentItem : TextDocumentIdentifier
    {
        public string LanguageId { get; set; }

        public int Version { get; set; }

        public string Text { get; set; }
    }

    public class TextDocumentPositionParams
    {
        public TextDocumentIdentifier TextDocument { get; set; }

        public Position Position { get; set; }
    }

    /// <summary>
    /// A null Text is applied as an empty string.
    /// </summary>
    public class TextDocumentContentChangeEvent
    {
        /// <summary>
        /// The range replaced; the whole document when null.
        /// </summary>
        public Range Range { get; set; }

        public string Text { get; set; }
    }

    public class DidOpenTextDocumentParams
    {
        public TextDocumentItem TextDocument { get; set; }
    }

    public class DidChangeTextDocumentParams
    {
        /// <summary>
        /// Of the item, only Uri is read when changes are applied.
        /// </summary>
        public TextDocumentItem TextDocument { get; set; }

        /// <summary>
        /// Changes are applied in array order, each to the text left by the one before it.
        /// </summary>
        public TextDocumentContentChangeEvent[] ContentChanges { get; set; }
    }

    public class DidCloseTextDocumentParams
    {
        public TextDocumentIdentifier TextDocument { get; set; }
    }

    public class DidChangeConfigurationParams
    {
        public OracleLangServerSettings Settings { get; set; }
    }

    public class DidOpenTextDocumentNotification
    {
        /// <summary>
        /// The name must be the method the client sends, or the notification is not matched.
        /// </summary>
        public static readonly EventStronglyTyped<DidOpenTextDocumentParams> Type =
            EventStronglyTyped<DidOpenTextDocumentParams>.GetInstance("textDocument/didOpen");
    }

    public class DidChangeTextDocumentNotification
    {
        public static readonly EventStronglyTyped<DidChangeTextDocumentParams> Type =
            EventStronglyTyped<DidChangeTextDocumentParams>.GetInstance("textDocument/didChange");
    }

    public class DidCloseTextDocumentNotification
    {
        public static readonly EventStronglyTyped<DidCloseTextDocumentParams> Type =
            EventStronglyTyped<DidCloseTextDocumentParams>.GetInstance("textDocument/didClose");
    }

    public class DidChangeConfigurationNotification
    {
        /// <summary>
        /// Settings without values are ignored by the handler.
        /// </summary>
        public static readonly EventStronglyTyped<DidChangeConfigurationParams> Type =
            EventStronglyTyped<DidChangeConfigurationParams>.GetInstance("workspace/didChangeConfiguration");
    }
}
