/*
 * Defines the disconnect request: its arguments carry optional restart and terminate-debuggee
 * flags, where null means the client sent no value, and the request routes itself to the processor
 * overload for disconnect and then to post-processing.
 */
using Newtonsoft.Json;
using QuaveVel.DebugAdapterProtocol.Protocol;
using QuaveVel.WebSocketIoAdapter;

namespace QuaveVel.DebugAdapterProtocol.Requests
{
    public class DisconnectRequestArguments : RequestArguments
    {
        // Indicates whether the debuggee should be restarted when the backend has disconnected.
        public bool? restart;
        // Indicates whether the debuggee should be terminated when the backend terminates.
        public bool? terminateDebuggee;
    }

    public class DisconnectRequest : Request
    {
        [JsonIgnore]
        public new DisconnectRequestArguments TypedArguments { get; set; }

        /// <summary>
        /// Overrides the base property, so even code holding a plain Request reads and writes
        /// TypedArguments here; setting any other argument type throws InvalidCastException.
        /// </summary>
        public override RequestArguments Arguments
        {
            get { return TypedArguments; }
            set { TypedArguments = (DisconnectRequestArguments)value; }
        }

        public DisconnectRequest(DisconnectRequestArguments args = null) : base("disconnect", args)
        {
        }

        public DisconnectRequest(int aSeq, DisconnectRequestArguments args = null) : base(aSeq, "disconnect", args)
        {
        }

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
