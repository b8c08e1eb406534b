using QuaveVel.DebugAdapterProtocol.Protocol;
using QuaveVel.DebugAdapterProtocol.Types;
using QuaveVel.WebSocketIoAdapter;

namespace QuaveVel.DebugAdapterProtocol.Requests
{
    /// <summary>
    /// line is required, and column is nullable so that an absent column is not read as 0.
    /// </summary>
    public class GotoTargetsRequestArguments : RequestArguments
    {
        // The source location for which the goto targets are determined.
        public Source source;

        // The line location for which the goto targets are determined.
        public int line;

        // An optional column location for which the goto targets are determined.
        public int? column;
    }


    /// <summary>
    /// There is no typed argument accessor here, so the arguments are read through the base Request
    /// members.
    /// </summary>
    public class GotoTargetsRequest : Request
    {
        public GotoTargetsRequest(GotoTargetsRequestArguments args = null) : base("gotoTargets", args)
        {
        }

        public GotoTargetsRequest(int aSeq, GotoTargetsRequestArguments args = null) : base(aSeq, "gotoTargets", args)
        {
        }

        /// <summary>
        /// The static type of this picks the gotoTargets overload on ctx.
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
