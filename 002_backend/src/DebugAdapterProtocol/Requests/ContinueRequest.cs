using Newtonsoft.Json;
using QuaveVel.DebugAdapterProtocol.Protocol;
using QuaveVel.WebSocketIoAdapter;

namespace QuaveVel.DebugAdapterProtocol.Requests
{
    /// <summary>
    /// threadId is not nullable, so a payload that omits it deserializes as thread 0.
    /// </summary>
    public class ContinueRequestArguments : RequestArguments
    {
        // Continue execution for the specified thread (if possible). If the backend cannot continue on a single thread
        // but will continue on all threads, it should set the 'allThreadsContinued' attribute in the response to true.
        public int threadId;
    }

    public class ContinueRequest : Request
    {
        [JsonIgnore]
        public new ContinueRequestArguments TypedArguments { get; set; }

        public override RequestArguments Arguments
        {
            get { return TypedArguments; }
            // The cast throws for any other RequestArguments subtype. Null is stored as is.
            set { TypedArguments = (ContinueRequestArguments)value; }
        }
        public ContinueRequest(ContinueRequestArguments args = null) : base("continue", args)
        {
        }

        public ContinueRequest(int aSeq, ContinueRequestArguments args = null) : base(aSeq, "continue", args)
        {
        }

        /// <summary>
        /// Overload resolution on ctx depends on this being typed as ContinueRequest.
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
