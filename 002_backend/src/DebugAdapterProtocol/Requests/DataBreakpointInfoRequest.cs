using Newtonsoft.Json;
using QuaveVel.DebugAdapterProtocol.Protocol;
using QuaveVel.WebSocketIoAdapter;

namespace QuaveVel.DebugAdapterProtocol.Requests
{
    /// <summary>
    /// When variablesReference is null, name is read as an expression. When it is set, name is a
    /// child of that container.
    /// </summary>
    public class DataBreakpointInfoRequestArguments : RequestArguments
    {
        // Reference to the Variable container if the data breakpoint is requested for a child of the container.
        public int? variablesReference;

        // The name of the Variable's child to obtain data breakpoint information for.
        // If variablesReference isn't provided, this can be an expression.
        public string name;
    }


    public class DataBreakpointInfoRequest : Request
    {
        [JsonIgnore]
        public new DataBreakpointInfoRequestArguments TypedArguments { get; set; }

        public override RequestArguments Arguments
        {
            get { return TypedArguments; }
            // The cast throws for any other RequestArguments subtype. Null passes through.
            set { TypedArguments = (DataBreakpointInfoRequestArguments)value; }
        }

        public DataBreakpointInfoRequest(DataBreakpointInfoRequestArguments args = null) : base("dataBreakpointInfo", args)
        {
        }

        public DataBreakpointInfoRequest(int aSeq, DataBreakpointInfoRequestArguments args = null) : base(aSeq, "dataBreakpointInfo", args)
        {
        }

        /// <summary>
        /// The static type of this picks the dataBreakpointInfo overload on ctx.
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
