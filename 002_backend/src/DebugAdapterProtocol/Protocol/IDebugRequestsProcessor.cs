using QuaveVel.DebugAdapterProtocol.Requests;

namespace QuaveVel.DebugAdapterProtocol.Protocol
{
    /// <summary>
    /// Processor of the requests: every request class dispatches to its ProcessRequest (creates the response)
    /// and to its PostProcessRequest (actions that follow the response).
    /// </summary>
    internal interface IDebugRequestsProcessor
    {
        /// <summary>
        /// Each request class calls ProcessRequest(this), and the overload is picked by its static
        /// type. A new request type needs its own pair of members here, or its class will not
        /// compile.
        /// </summary>
        Response ProcessRequest(AttachRequest req);
        /// <summary>
        /// This is called after the response. Events that must follow the response belong here, not
        /// in ProcessRequest, or they may reach the client before it.
        /// </summary>
        void PostProcessRequest(AttachRequest req);
        Response ProcessRequest(BreakpointLocationsRequest req);
        void PostProcessRequest(BreakpointLocationsRequest req);
        /// <summary>
        /// This is the custom request of the adapter, dispatched like the protocol requests.
        /// </summary>
        Response ProcessRequest(CalvaVoRequest req);
        void PostProcessRequest(CalvaVoRequest req);
        Response ProcessRequest(CompletionsRequest req);
        void PostProcessRequest(CompletionsRequest req);
        /// <summary>
        /// Configuration is complete only after this request, which is what ConfigCompleteEventBody
        /// reports to the client.
        /// </summary>
        Response ProcessRequest(ConfigurationDoneRequest req);
        void PostProcessRequest(ConfigurationDoneRequest req);
        Response ProcessRequest(ContinueRequest req);
        void PostProcessRequest(ContinueRequest req);
        Response ProcessRequest(DataBreakpointInfoRequest req);
        void PostProcessRequest(DataBreakpointInfoRequest req);
        Response ProcessRequest(DisassembleRequest req);
        void PostProcessRequest(DisassembleRequest req);
        Response ProcessRequest(DisconnectRequest req);
        void PostProcessRequest(DisconnectRequest req);
        Response ProcessRequest(EvaluateRequest req);
        void PostProcessRequest(EvaluateRequest req);
        Response ProcessRequest(ExceptionInfoRequest req);
        void PostProcessRequest(ExceptionInfoRequest req);
        Response ProcessRequest(GotoRequest req);
        void PostProcessRequest(GotoRequest req);
        Response ProcessRequest(GotoTargetsRequest req);
        void PostProcessRequest(GotoTargetsRequest req);
        Response ProcessRequest(InitializeRequest req);
        void PostProcessRequest(InitializeRequest req);
        /// <summary>
        /// Launch and attach share the JDWP listener arguments (address and port range) and
        /// stopOnEntry. Only launch carries entryScript.
        /// </summary>
        Response ProcessRequest(LaunchRequest req);
        void PostProcessRequest(LaunchRequest req);
        Response ProcessRequest(LoadedSourcesRequest req);
        void PostProcessRequest(LoadedSourcesRequest req);
        Response ProcessRequest(ModulesRequest req);
        void PostProcessRequest(ModulesRequest req);
        Response ProcessRequest(NextRequest req);
        void PostProcessRequest(NextRequest req);
        Response ProcessRequest(PauseRequest req);
        void PostProcessRequest(PauseRequest req);
        Response ProcessRequest(ReadMemoryRequest req);
        void PostProcessRequest(ReadMemoryRequest req);
        Response ProcessRequest(RestartFrameRequest req);
        void PostProcessRequest(RestartFrameRequest req);
        Response ProcessRequest(RestartRequest req);
        void PostProcessRequest(RestartRequest req);
        Response ProcessRequest(ReverseContinueRequest req);
        void PostProcessRequest(ReverseContinueRequest req);
        Response ProcessRequest(ScopesRequest req);
        void PostProcessRequest(ScopesRequest req);
        Response ProcessRequest(SetBreakpointsRequest req);
        void PostProcessRequest(SetBreakpointsRequest req);
        Response ProcessRequest(SetDataBreakpointsRequest req);
        void PostProcessRequest(SetDataBreakpointsRequest req);
        Response ProcessRequest(SetExceptionBreakpointsRequest req);
        void PostProcessRequest(SetExceptionBreakpointsRequest req);
        Response ProcessRequest(SetExpressionRequest req);
        void PostProcessRequest(SetExpressionRequest req);
        Response ProcessRequest(SetFunctionBreakpointsRequest req);
        void PostProcessRequest(SetFunctionBreakpointsRequest req);
        Response ProcessRequest(SetInstructionBreakpointsRequest req);
        void PostProcessRequest(SetInstructionBreakpointsRequest req);
        Response ProcessRequest(SetVariableRequest req);
        void PostProcessRequest(SetVariableRequest req);
        Response ProcessRequest(SourceRequest req);
        void PostProcessRequest(SourceRequest req);
        Response ProcessRequest(StackTraceRequest req);
        void PostProcessRequest(StackTraceRequest req);
        Response ProcessRequest(StepBackRequest req);
        void PostProcessRequest(StepBackRequest req);
        Response ProcessRequest(StepInRequest req);
        void PostProcessRequest(StepInRequest req);
        Response ProcessRequest(StepInTargetsRequest req);
        void PostProcessRequest(StepInTargetsRequest req);
        Response ProcessRequest(StepOutRequest req);
        void PostProcessRequest(StepOutRequest req);
        Response ProcessRequest(TerminateRequest req);
        void PostProcessRequest(TerminateRequest req);
        Response ProcessRequest(TerminateThreadsRequest req);
        void PostProcessRequest(TerminateThreadsRequest req);
        Response ProcessRequest(ThreadsRequest req);
        void PostProcessRequest(ThreadsRequest req);
        Response ProcessRequest(ToggleFormattingRequest req);
        void PostProcessRequest(ToggleFormattingRequest req);
        Response ProcessRequest(VariablesRequest req);
        void PostProcessRequest(VariablesRequest req);
    }
}
