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
        // Address and port range of the JDWP listener the database connects to.
        public string jdwp_address;
        /// <summary>
        /// These are the bounds for the JDWP listener port. The address and port obtained are
        /// reported in the 'jdwpListener' event.
        /// </summary>
        public int jdwp_startPort;
        public int jdwp_endPort;
        // Stop on entry to the debugged unit.
        public bool stopOnEntry;
        // The script (an oracle:/// URI of the unit) the database runs under the debugger.
        public string entryScript;
    }

    public class LaunchRequest : Request
    {
        /// <summary>
        /// JsonIgnore keeps this backing property out of the JSON.
        /// </summary>
        [JsonIgnore]
        public new LaunchRequestArguments TypedArguments { get; set; }

        /// <summary>
        /// This hides the base property rather than overriding it, so reads through a Request
        /// reference go to the base Arguments.
        /// </summary>
        public new LaunchRequestArguments Arguments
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

        /// <summary>
        /// The overload is resolved by the static type LaunchRequest.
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
