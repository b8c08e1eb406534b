using Newtonsoft.Json;
using QuaveVel.DebugAdapterProtocol.Protocol;
using QuaveVel.DebugAdapterProtocol.Types;
using QuaveVel.WebSocketIoAdapter;

namespace QuaveVel.DebugAdapterProtocol.Requests
{
    /// <summary>
    /// A null frameId selects the global scope instead of a stack frame. A null format leaves
    /// formatting unspecified.
    /// </summary>
    public class EvaluateRequestArguments : RequestArguments
    {
        // The expression to evaluate.
        public string expression;
        // Evaluate the expression in the scope of this stack frame. If not specified, the expression is evaluated in
        // the global scope.
        public int? frameId;
        // The context in which the evaluate request is run.
        public string context;
        // Specifies details on how to format the Evaluate result.
        public ValueFormat format;
    }


    public class EvaluateRequest : Request
    {
        [JsonIgnore]
        public new EvaluateRequestArguments TypedArguments { get; set; }

        public override RequestArguments Arguments
        {
            get { return TypedArguments; }
            // The cast throws for any other RequestArguments subtype. Null passes through.
            set { TypedArguments = (EvaluateRequestArguments)value; }
        }

        public EvaluateRequest(EvaluateRequestArguments args = null) : base("evaluate", args)
        {
        }

        public EvaluateRequest(int aSeq, EvaluateRequestArguments args = null) : base(aSeq, "evaluate", args)
        {
        }

        /// <summary>
        /// The static type of this picks the evaluate overload on ctx.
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
