using Newtonsoft.Json;
using QuaveVel.DebugAdapterProtocol.Protocol;
using QuaveVel.DebugAdapterProtocol.Types;

namespace QuaveVel.DebugAdapterProtocol.Requests
{
    public class TerminateRequest : Request
    {
        [JsonIgnore]
        public TerminateRequestArguments TypedArguments { get; set; }
        /// <summary>
        /// The base constructor assigns through this override, so TypedArguments is set from the
        /// constructor argument too. Arguments of another type throw InvalidCastException.
        /// </summary>
        public override RequestArguments Arguments
        {
            get { return TypedArguments; }
            set { TypedArguments = (TerminateRequestArguments)value; }
        }

        public TerminateRequest(TerminateRequestArguments args = null) :
            base("terminate", args)
        { }
        public TerminateRequest(int aSeq, TerminateRequestArguments args = null) :
            base(aSeq, "terminate", args)
        { }
        internal override Response ProcessAndCreateResponse(IDebugRequestsProcessor ctx)
        {
            return ctx.ProcessRequest(this);
        }
        internal override void PostProcessMessageActions(IDebugRequestsProcessor ctx)
        {
            ctx.PostProcessRequest(this);
        }
    }

    public class TerminateThreadsRequestArguments : RequestArguments
    {
        public int[] threadIds;

        public TerminateThreadsRequestArguments() : base()
        { }
    }

    /// <summary>
    /// There is no typed property here, so threadIds is reached only by casting the base Arguments.
    /// </summary>
    public class TerminateThreadsRequest : Request
    {
        public TerminateThreadsRequest(TerminateThreadsRequestArguments args = null) :
            base("terminateThreads", args)
        { }
        public TerminateThreadsRequest(int aSeq, TerminateThreadsRequestArguments args = null) :
            base(aSeq, "terminateThreads", args)
        { }
        internal override Response ProcessAndCreateResponse(IDebugRequestsProcessor ctx)
        {
            return ctx.ProcessRequest(this);
        }
        internal override void PostProcessMessageActions(IDebugRequestsProcessor ctx)
        {
            ctx.PostProcessRequest(this);
        }
    }

    public class ThreadsRequestArguments : RequestArguments
    {

        public ThreadsRequestArguments() : base()
        { }
    }

    public class ThreadsRequest : Request
    {
        public ThreadsRequest(ThreadsRequestArguments args = null) :
            base("threads", args)
        { }
        public ThreadsRequest(int aSeq, ThreadsRequestArguments args = null) :
            base(aSeq, "threads", args)
        { }
        internal override Response ProcessAndCreateResponse(IDebugRequestsProcessor ctx)
        {
            return ctx.ProcessRequest(this);
        }
        internal override void PostProcessMessageActions(IDebugRequestsProcessor ctx)
        {
            ctx.PostProcessRequest(this);
        }
    }

    public class ToggleFormattingRequestArguments : RequestArguments
    {

        public ToggleFormattingRequestArguments() : base()
        { }
    }

    public class ToggleFormattingRequest : Request
    {
        public ToggleFormattingRequest(ToggleFormattingRequestArguments args = null) :
            base("toggleFormatting", args)
        { }
        public ToggleFormattingRequest(int aSeq, ToggleFormattingRequestArguments args = null) :
            base(aSeq, "toggleFormatting", args)
        { }
        internal override Response ProcessAndCreateResponse(IDebugRequestsProcessor ctx)
        {
            return ctx.ProcessRequest(this);
        }
        internal override void PostProcessMessageActions(IDebugRequestsProcessor ctx)
        {
            ctx.PostProcessRequest(this);
        }
    }

    public class VariablesRequestArguments : RequestArguments
    {
        /// <summary>
        /// This reference comes from an earlier scopes or variables response. A null start and
        /// count ask for no paging.
        /// </summary>
        public int variablesReference;
        public string filter;
        public int? start;
        public int? count;
        public ValueFormat format;

        public VariablesRequestArguments() : base()
        { }
    }

    public class VariablesRequest : Request
    {
        [JsonIgnore]
        public VariablesRequestArguments TypedArguments { get; set; }
        /// <summary>
        /// The base constructor assigns through this override, so TypedArguments is set from the
        /// constructor argument. Any other argument type throws InvalidCastException.
        /// </summary>
        public override RequestArguments Arguments
        {
            get { return TypedArguments; }
            set { TypedArguments = (VariablesRequestArguments)value; }
        }

        public VariablesRequest(VariablesRequestArguments args = null) :
            base("variables", args)
        { }
        public VariablesRequest(int aSeq, VariablesRequestArguments args = null) :
            base(aSeq, "variables", args)
        { }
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
