/*
 * Defines the configurationDone request, whose argument type has no fields; the request dispatches
 * itself to the processor's overload for this type, then to its post-processing hook.
 */
using Newtonsoft.Json;
using QuaveVel.DebugAdapterProtocol.Protocol;
using QuaveVel.WebSocketIoAdapter;

namespace QuaveVel.DebugAdapterProtocol.Requests
{
    public class ConfigurationDoneRequestArguments : RequestArguments
    { }

    public class ConfigurationDoneRequest : Request
    {
        /// <summary>
        /// Ignored by the serializer so the arguments are written once, through Arguments.
        /// </summary>
        [JsonIgnore]
        public new ConfigurationDoneRequestArguments TypedArguments { get; set; }

        public override RequestArguments Arguments
        {
            get { return TypedArguments; }
            // The cast throws InvalidCastException for any other argument type; null passes
            // through unchanged.
            set { TypedArguments = (ConfigurationDoneRequestArguments)value; }
        }

        public ConfigurationDoneRequest(ConfigurationDoneRequestArguments args = null) : base("configurationDone", args)
        {
        }

        public ConfigurationDoneRequest(int aSeq, ConfigurationDoneRequestArguments args = null) : base(aSeq, "configurationDone", args)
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
