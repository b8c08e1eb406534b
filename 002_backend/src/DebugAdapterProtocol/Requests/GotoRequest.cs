/*
 * Defines the goto request, pairing a thread id with a target id, and forwards it to the
 * processor's goto overload for the response and then for post-processing.
 */
using Newtonsoft.Json;
using QuaveVel.DebugAdapterProtocol.Protocol;
using QuaveVel.WebSocketIoAdapter;

namespace QuaveVel.DebugAdapterProtocol.Requests
{
    /// <summary>
    /// Both ids are non-nullable ints, so a field absent from the JSON stays 0.
    /// </summary>
    public class GotoRequestArguments : RequestArguments
    {
        // Set the goto target for this thread.
        public int threadId;

        // The location where the debuggee will continue to run.
        public int targetId;
    }


    public class GotoRequest : Request
    {
        [JsonIgnore]
        public new GotoRequestArguments TypedArguments { get; set; }

        /// <summary>
        /// Unlike a property hidden with new, this override is reached through a Request reference
        /// too; the setter's cast rejects other argument types.
        /// </summary>
        public override RequestArguments Arguments
        {
            get { return TypedArguments; }
            set { TypedArguments = (GotoRequestArguments)value; }
        }

        public GotoRequest(GotoRequestArguments args = null) : base("goto", args)
        {
        }

        public GotoRequest(int aSeq, GotoRequestArguments args = null) : base(aSeq, "goto", args)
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
