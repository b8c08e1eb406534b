using QuaveVel.DebugAdapterProtocol.Protocol;
using QuaveVel.WebSocketIoAdapter;

namespace QuaveVel.DebugAdapterProtocol.Requests
{
    /// <summary>
    /// Only column is required. frameId and line are nullable, so an omitted value stays null
    /// instead of reading as 0.
    /// </summary>
    public class CompletionsRequestArguments : RequestArguments
    {
        // Returns completions in the scope of this stack frame. If not specified, the completions are returned
        // for the global scope.
        public int? frameId;

        // One or more source lines. Typically this is the text users have typed into the debug console before
        // they asked for completion.
        public string text;

        // The character position for which to determine the completion proposals.
        public int column;

        // The line for which to determine the completion proposals. If missing the first line of the text is
        // assumed.
        public int? line;
    }


    /// <summary>
    /// There is no typed argument accessor here, so the arguments are reached only through the base
    /// Request members.
    /// </summary>
    public class CompletionsRequest : Request
    {
        public CompletionsRequest(CompletionsRequestArguments args = null) : base("completions", args)
        {
        }

        public CompletionsRequest(int aSeq, CompletionsRequestArguments args = null) : base(aSeq, "completions", args)
        {
        }

        /// <summary>
        /// The static type of this selects the completions overload on ctx.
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
