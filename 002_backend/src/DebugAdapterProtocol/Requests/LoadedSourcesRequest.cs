/*
 * Defines the loadedSources request, whose arguments are empty; it has no typed Arguments
 * property, so its arguments stay in the base Request property.
 */
using QuaveVel.DebugAdapterProtocol.Protocol;
using QuaveVel.WebSocketIoAdapter;

namespace QuaveVel.DebugAdapterProtocol.Requests
{
    public class LoadedSourcesRequestArguments : RequestArguments
    {
    }


    public class LoadedSourcesRequest : Request
    {
        public LoadedSourcesRequest(LoadedSourcesRequestArguments args = null) : base("loadedSources", args)
        {
        }

        public LoadedSourcesRequest(int aSeq, LoadedSourcesRequestArguments args = null) : base(aSeq, "loadedSources", args)
        {
        }

        /// <summary>
        /// Hands this request to the processor's loadedSources overload to build the reply.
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
