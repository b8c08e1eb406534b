/*
 * Defines the exceptionInfo request, which names one thread by id, and passes itself to the
 * request processor to build the response and then to run post-processing actions.
 */
using Newtonsoft.Json;
using QuaveVel.DebugAdapterProtocol.Protocol;
using QuaveVel.WebSocketIoAdapter;

namespace QuaveVel.DebugAdapterProtocol.Requests
{
    public class ExceptionInfoRequestArguments : RequestArguments
    {
        // Thread for which exception information should be retrieved.
        public int threadId;
    }


    public class ExceptionInfoRequest : Request
    {
        [JsonIgnore]
        public new ExceptionInfoRequestArguments TypedArguments { get; set; }

        public override RequestArguments Arguments
        {
            get { return TypedArguments; }
            set { TypedArguments = (ExceptionInfoRequestArguments)value; }
        }

        public ExceptionInfoRequest(ExceptionInfoRequestArguments args = null) : base("exceptionInfo", args)
        {
        }

        public ExceptionInfoRequest(int aSeq, ExceptionInfoRequestArguments args = null) : base(aSeq, "exceptionInfo", args)
        {
        }

        /// <summary>
        /// Passing this with its static type makes the compiler choose the ExceptionInfoRequest
        /// overload of ProcessRequest, so handling is picked by request class, not by the command
        /// string.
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
