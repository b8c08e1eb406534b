/*
 * Defines the "calvavo" request: a typed argument record carrying a type string plus a logging
 * switch and level, and a request that hands itself to the request processor for a response and
 * then for post-processing.
 */
using Newtonsoft.Json;
using QuaveVel.Common;
using QuaveVel.DebugAdapterProtocol.Protocol;
using QuaveVel.WebSocketIoAdapter;

namespace QuaveVel.DebugAdapterProtocol.Requests
{
    public class CalvaVoRequestArguments : RequestArguments
    {
        public string type;
        public bool loggingEnabled;
        public LogLevel logLevel;
    }

    public class CalvaVoRequest : Request
    {
        [JsonIgnore]
        public new CalvaVoRequestArguments TypedArguments { get; set; }

        /// <summary>
        /// Declared with new rather than override, so it is used only when the static type is
        /// CalvaVoRequest; code holding a plain Request reads the base Arguments instead.
        /// </summary>
        public new CalvaVoRequestArguments Arguments {
            get { return TypedArguments; }
            set { TypedArguments = value; }
        }

        public CalvaVoRequest(CalvaVoRequestArguments args = null) : base("calvavo", args)
        {
        }

        public CalvaVoRequest(int aSeq, CalvaVoRequestArguments args = null) : base(aSeq, "calvavo", args)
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
