using Newtonsoft.Json;
using QuaveVel.DebugAdapterProtocol.Protocol;
using QuaveVel.WebSocketIoAdapter;

namespace QuaveVel.DebugAdapterProtocol.Requests
{
    public class AttachRequestArguments : RequestArguments
    {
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
    }

    public class AttachRequest : Request
    {
        /// <summary>
        /// JsonIgnore keeps this backing property out of the JSON.
        /// </summary>
        [JsonIgnore]
        public new AttachRequestArguments TypedArguments { get; set; }

        /// <summary>
        /// This hides the base property instead of overriding it: code holding a Request reference
        /// reads the base Arguments, not TypedArguments.
        /// </summary>
        public new AttachRequestArguments Arguments
        {
            get { return TypedArguments; }
            set { TypedArguments = value; }
        }

        public AttachRequest(AttachRequestArguments args = null) : base("attach", args)
        {
        }

        public AttachRequest(int aSeq, AttachRequestArguments args = null) : base(aSeq, "attach", args)
        {
        }

        /// <summary>
        /// The overload is resolved by the static type AttachRequest, which gives the typed
        /// dispatch.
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
