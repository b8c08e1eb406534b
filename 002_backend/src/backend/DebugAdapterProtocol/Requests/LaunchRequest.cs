using Newtonsoft.Json;
using QuaveVel.DebugAdapterProtocol.Protocol;
using QuaveVel.WebSocketIoAdapter;

namespace QuaveVel.DebugAdapterProtocol.Requests
{
    public class LaunchRequestArguments : RequestArguments
    {
        // If noDebug is true the launch request should launch the program without enabling debugging.
        public bool? noDebug;
        // Optional data from the previous, restarted session.
        // The data is sent as the 'restart' attribute of the 'terminated' event.
        // The client should leave the data intact.
        public object __restart;
    }

    public class LaunchRequest : Request
    {
        [JsonIgnore]
        public new object TypedArguments { get; set; }

        public new object Arguments
        {
            get { return TypedArguments; }
            set { TypedArguments = value; }
        }

        public LaunchRequest(LaunchRequestArguments args = null) : base("launch", args)
        {
        }

        public LaunchRequest(int aSeq, LaunchRequestArguments args = null) : base(aSeq, "launch", args)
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
