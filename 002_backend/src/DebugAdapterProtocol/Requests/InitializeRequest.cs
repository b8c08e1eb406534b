using Newtonsoft.Json;
using QuaveVel.DebugAdapterProtocol.Protocol;
using QuaveVel.WebSocketIoAdapter;

namespace QuaveVel.DebugAdapterProtocol.Requests
{
    public class InitializeRequestArguments : RequestArguments
    {
        // The ID of the client using this adapter.
        public string clientID;
        // The human- readable name of the client using this adapter.
        public string clientName;
        // The ID of the debug adapter.
        public string adapterID;
        // The ISO- 639 locale of the client using this adapter, e.g. en- US or de- CH.
        public string locale;
        // If true all line numbers are 1 - based (default).
        public bool? linesStartAt1;
        // If true all column numbers are 1 - based (default).
        public bool? columnsStartAt1;
        // Determines in what format paths are specified. The default is 'path', which is the native format. Values are 'path' and 'uri'.
        public string pathFormat;
        // Backend/client supports the optional type attribute for variables.
        public bool? supportsVariableType;
        // Backend/client supports the paging of variables.
        public bool? supportsVariablePaging;
        // Backend/client supports the runInTerminal request.
        public bool? supportsRunInTerminalRequest;
        // Backend/client supports memory references.
        public bool? supportsMemoryReferences;
        // Backend/client supports progress reporting.
        public bool? supportsProgressReporting;
        // Backend/client supports the invalidated event.
        public bool? supportsInvalidatedEvent;
    }

    public class InitializeRequest : Request
    {
        [JsonIgnore]
        public new InitializeRequestArguments TypedArguments { get; set; }

        public override RequestArguments Arguments
        {
            get { return TypedArguments; }
            // The cast throws for any other RequestArguments subtype. Null passes through.
            set { TypedArguments = (InitializeRequestArguments)value; }
        }

        public InitializeRequest(InitializeRequestArguments args = null) : base("initialize", args)
        {
        }

        public InitializeRequest(int aSeq, InitializeRequestArguments args = null) : base(aSeq, "initialize", args)
        {
        }

        /// <summary>
        /// The static type of this picks the initialize overload on ctx. That dispatch depends on
        /// this call staying in this class.
        /// </summary>
        internal override Response ProcessAndCreateResponse(IDebugRequestsProcessor ctx)
        {
            return ctx.ProcessRequest(this);
        }

        internal override void PostProcessMessageActions(IDebugRequestsProcessor ctx)
        {
            ctx.PostProcessRequest(this);
        }
    }
}
