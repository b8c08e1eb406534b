/*
 * Defines the typed request messages and their argument records for a block of Debug Adapter
 * Protocol commands, from modules through terminate. Each request class fixes its command string
 * through its base constructor call, and optionally takes a sequence number. Processing is
 * double-dispatched: each override of ProcessAndCreateResponse and PostProcessMessageActions
 * passes `this` to IDebugRequestsProcessor, so the compiler binds the overload for the concrete
 * request type. Classes with a TypedArguments property keep their arguments in that one strongly
 * typed slot and expose it through the Arguments override. The other classes hand their arguments
 * only to the base constructor.
 */
using Newtonsoft.Json;
using QuaveVel.DebugAdapterProtocol.Protocol;
using QuaveVel.DebugAdapterProtocol.Types;

namespace QuaveVel.DebugAdapterProtocol.Requests
{
    /// <summary>
    /// Paging window for the modules command. Both bounds are nullable, so an absent value stays
    /// null instead of turning into 0, and the processor can tell "not given" apart from an
    /// explicit zero.
    /// </summary>
    public class ModulesRequestArguments : RequestArguments
    {
        public int? startModule;
        public int? moduleCount;

        public ModulesRequestArguments() : base()
        { }
    }

    public class ModulesRequest : Request
    {
        /// <summary>
        /// Both constructors pin the command to "modules". The one without aSeq leaves the sequence
        /// number to the base class, and a null args is passed on to the base as null.
        /// </summary>
        public ModulesRequest(ModulesRequestArguments args = null) :
            base("modules", args)
        { }
        /// <summary>
        /// Use this overload when the sequence number is already known, for example when rebuilding
        /// a message read from the wire.
        /// </summary>
        public ModulesRequest(int aSeq, ModulesRequestArguments args = null) :
            base(aSeq, "modules", args)
        { }
        /// <summary>
        /// Passing `this` with the static type ModulesRequest makes overload resolution choose the
        /// processor's modules-specific ProcessRequest at compile time. That overload's Response is
        /// returned unchanged.
        /// </summary>
        internal override Response ProcessAndCreateResponse(IDebugRequestsProcessor ctx)
        {
            return ctx.ProcessRequest(this);
        }
        /// <summary>
        /// Runs the matching PostProcessRequest overload after processing. It returns nothing, so
        /// any follow-up work lives entirely in the processor.
        /// </summary>
        internal override void PostProcessMessageActions(IDebugRequestsProcessor ctx)
        {
            ctx.PostProcessRequest(this);
        }
    }

    public class NextRequestArguments : RequestArguments
    {
        /// <summary>
        /// Plain int with no null state. If the property is missing from incoming JSON, the field
        /// keeps its default of 0.
        /// </summary>
        public int threadId;
        /// <summary>
        /// Nullable, so a request that leaves out granularity keeps null here rather than taking
        /// the enum's first value.
        /// </summary>
        public SteppingGranularity? granularity;

        public NextRequestArguments() : base()
        { }
    }

    public class NextRequest : Request
    {
        /// <summary>
        /// JsonIgnore keeps this property out of serialization. The overridden Arguments property
        /// returns the same object, so without it the arguments would be written twice.
        /// </summary>
        [JsonIgnore]
        public NextRequestArguments TypedArguments { get; set; }
        /// <summary>
        /// Both accessors route to TypedArguments, so anything stored through the base-typed
        /// Arguments ends up in the typed slot. The setter's cast throws InvalidCastException for
        /// any other RequestArguments subclass. Null passes through as null.
        /// </summary>
        public override RequestArguments Arguments
        {
            get { return TypedArguments; }
            set { TypedArguments = (NextRequestArguments)value; }
        }


        /// <summary>
        /// Command name "next". A null args leaves TypedArguments null if the base stores it
        /// through Arguments.
        /// </summary>
        public NextRequest(NextRequestArguments args = null) :
            base("next", args)
        { }
        public NextRequest(int aSeq, NextRequestArguments args = null) :
            base(aSeq, "next", args)
        { }
        /// <summary>
        /// Same dispatch pattern: `this` is a NextRequest here, which selects the next-specific
        /// processor overload.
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

    public class PauseRequestArguments : RequestArguments
    {
        /// <summary>
        /// Required thread id, defaulting to 0 when absent, just like the other non-nullable ids in
        /// this file.
        /// </summary>
        public int threadId;

        public PauseRequestArguments() : base()
        { }
    }

    public class PauseRequest : Request
    {
        /// <summary>
        /// Hidden from JSON for the same reason as the other TypedArguments properties: Arguments
        /// already exposes this object.
        /// </summary>
        [JsonIgnore]
        public PauseRequestArguments TypedArguments { get; set; }
        public override RequestArguments Arguments
        {
            get { return TypedArguments; }
            // The cast enforces that only PauseRequestArguments can be stored. Any other argument
            // type fails here, at assignment time, not later during processing.
            set { TypedArguments = (PauseRequestArguments)value; }
        }


        public PauseRequest(PauseRequestArguments args = null) :
            base("pause", args)
        { }
        public PauseRequest(int aSeq, PauseRequestArguments args = null) :
            base(aSeq, "pause", args)
        { }
        /// <summary>
        /// Dispatches to the pause overload of ProcessRequest and returns its Response.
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

    /// <summary>
    /// Arguments for reading memory. memoryReference is a string, offset is optional and count is
    /// required.
    /// </summary>
    public class ReadMemoryRequestArguments : RequestArguments
    {
        public string memoryReference;
        /// <summary>
        /// Null here means no offset was sent. An explicit 0 stays 0, so the two cases remain
        /// distinct for the processor.
        /// </summary>
        public int? offset;
        /// <summary>
        /// Non-nullable: a request without count deserializes with count equal to 0.
        /// </summary>
        public int count;

        public ReadMemoryRequestArguments() : base()
        { }
    }

    /// <summary>
    /// Unlike most requests in this file, this class has no TypedArguments or Arguments override.
    /// Its ReadMemoryRequestArguments go only to the base constructor, and readers must get them
    /// back through the base type.
    /// </summary>
    public class ReadMemoryRequest : Request
    {
        public ReadMemoryRequest(ReadMemoryRequestArguments args = null) :
            base("readMemory", args)
        { }
        public ReadMemoryRequest(int aSeq, ReadMemoryRequestArguments args = null) :
            base(aSeq, "readMemory", args)
        { }
        /// <summary>
        /// Dispatches to the readMemory overload, selected by the static type of `this`.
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

    public class RestartFrameRequestArguments : RequestArguments
    {
        /// <summary>
        /// Plain int, so an absent frameId reads as 0.
        /// </summary>
        public int frameId;

        public RestartFrameRequestArguments() : base()
        { }
    }

    public class RestartFrameRequest : Request
    {
        [JsonIgnore]
        public RestartFrameRequestArguments TypedArguments { get; set; }
        public override RequestArguments Arguments
        {
            get { return TypedArguments; }
            // Assigning a non-RestartFrameRequestArguments value through Arguments throws at this
            // cast.
            set { TypedArguments = (RestartFrameRequestArguments)value; }
        }


        public RestartFrameRequest(RestartFrameRequestArguments args = null) :
            base("restartFrame", args)
        { }
        public RestartFrameRequest(int aSeq, RestartFrameRequestArguments args = null) :
            base(aSeq, "restartFrame", args)
        { }
        /// <summary>
        /// Dispatches to the restartFrame overload and returns its Response.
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

    /// <summary>
    /// Declares no fields of its own, so an instance serializes with only what RequestArguments
    /// contributes.
    /// </summary>
    public class RestartRequestArguments : RequestArguments
    {

        public RestartRequestArguments() : base()
        { }
    }

    /// <summary>
    /// Keeps the empty RestartRequestArguments type in a typed slot, so the processor overload can
    /// read it without casting.
    /// </summary>
    public class RestartRequest : Request
    {
        [JsonIgnore]
        public RestartRequestArguments TypedArguments { get; set; }
        public override RequestArguments Arguments
        {
            get { return TypedArguments; }
            // The cast allows only RestartRequestArguments or null.
            set { TypedArguments = (RestartRequestArguments)value; }
        }


        public RestartRequest(RestartRequestArguments args = null) :
            base("restart", args)
        { }
        public RestartRequest(int aSeq, RestartRequestArguments args = null) :
            base(aSeq, "restart", args)
        { }
        /// <summary>
        /// Dispatches to the restart overload of ProcessRequest.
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

    public class ReverseContinueRequestArguments : RequestArguments
    {
        /// <summary>
        /// Required thread id; defaults to 0 when missing.
        /// </summary>
        public int threadId;

        public ReverseContinueRequestArguments() : base()
        { }
    }

    /// <summary>
    /// Like ReadMemoryRequest, this class has no typed accessor and passes its arguments only to
    /// the base constructor.
    /// </summary>
    public class ReverseContinueRequest : Request
    {
        public ReverseContinueRequest(ReverseContinueRequestArguments args = null) :
            base("reverseContinue", args)
        { }
        public ReverseContinueRequest(int aSeq, ReverseContinueRequestArguments args = null) :
            base(aSeq, "reverseContinue", args)
        { }
        /// <summary>
        /// Dispatches to the reverseContinue overload of ProcessRequest.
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

    public class ScopesRequestArguments : RequestArguments
    {
        /// <summary>
        /// Plain int frame id; absent means 0.
        /// </summary>
        public int frameId;

        public ScopesRequestArguments() : base()
        { }
    }

    public class ScopesRequest : Request
    {
        [JsonIgnore]
        public ScopesRequestArguments TypedArguments { get; set; }
        public override RequestArguments Arguments
        {
            get { return TypedArguments; }
            // The cast throws for argument objects of any other request type.
            set { TypedArguments = (ScopesRequestArguments)value; }
        }


        public ScopesRequest(ScopesRequestArguments args = null) :
            base("scopes", args)
        { }
        public ScopesRequest(int aSeq, ScopesRequestArguments args = null) :
            base(aSeq, "scopes", args)
        { }
        /// <summary>
        /// Dispatches to the scopes overload of ProcessRequest.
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

    /// <summary>
    /// Breakpoint set for one source. The two arrays are object references, so null, an empty array
    /// and a filled array are three distinct states the processor receives as sent.
    /// </summary>
    public class SetBreakpointsRequestArguments : RequestArguments
    {
        public Source source;
        public SourceBreakpoint[] breakpoints;
        public int[] lines;
        /// <summary>
        /// Three-state flag: null when not sent, otherwise true or false.
        /// </summary>
        public bool? sourceModified;

        public SetBreakpointsRequestArguments() : base()
        { }
    }

    public class SetBreakpointsRequest : Request
    {
        [JsonIgnore]
        public SetBreakpointsRequestArguments TypedArguments { get; set; }
        public override RequestArguments Arguments
        {
            get { return TypedArguments; }
            // Routes Arguments into the typed slot. The cast throws for any other argument class.
            set { TypedArguments = (SetBreakpointsRequestArguments)value; }
        }

        public SetBreakpointsRequest(SetBreakpointsRequestArguments args = null) :
            base("setBreakpoints", args)
        { }
        public SetBreakpointsRequest(int aSeq, SetBreakpointsRequestArguments args = null) :
            base(aSeq, "setBreakpoints", args)
        { }
        /// <summary>
        /// Dispatches to the setBreakpoints overload of ProcessRequest.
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

    public class SetDataBreakpointsRequestArguments : RequestArguments
    {
        /// <summary>
        /// May be null or empty. This class does nothing to tell those apart or to replace either
        /// one.
        /// </summary>
        public DataBreakpoint[] breakpoints;

        public SetDataBreakpointsRequestArguments() : base()
        { }
    }

    public class SetDataBreakpointsRequest : Request
    {
        [JsonIgnore]
        public SetDataBreakpointsRequestArguments TypedArguments { get; set; }
        public override RequestArguments Arguments
        {
            get { return TypedArguments; }
            // Only SetDataBreakpointsRequestArguments or null get past this cast.
            set { TypedArguments = (SetDataBreakpointsRequestArguments)value; }
        }


        public SetDataBreakpointsRequest(SetDataBreakpointsRequestArguments args = null) :
            base("setDataBreakpoints", args)
        { }
        public SetDataBreakpointsRequest(int aSeq, SetDataBreakpointsRequestArguments args = null) :
            base(aSeq, "setDataBreakpoints", args)
        { }
        /// <summary>
        /// Dispatches to the setDataBreakpoints overload of ProcessRequest.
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

    /// <summary>
    /// Three independent arrays for exception breakpoints. Any of them may arrive null, and nothing
    /// here merges or checks them against each other.
    /// </summary>
    public class SetExceptionBreakpointsRequestArguments : RequestArguments
    {
        public string[] filters;
        public ExceptionFilterOptions[] filterOptions;
        public ExceptionOptions[] exceptionOptions;

        public SetExceptionBreakpointsRequestArguments() : base()
        { }
    }

    public class SetExceptionBreakpointsRequest : Request
    {
        [JsonIgnore]
        public SetExceptionBreakpointsRequestArguments TypedArguments { get; set; }
        public override RequestArguments Arguments
        {
            get { return TypedArguments; }
            // The cast throws unless the value is SetExceptionBreakpointsRequestArguments or null.
            set { TypedArguments = (SetExceptionBreakpointsRequestArguments)value; }
        }


        public SetExceptionBreakpointsRequest(SetExceptionBreakpointsRequestArguments args = null) :
            base("setExceptionBreakpoints", args)
        { }
        public SetExceptionBreakpointsRequest(int aSeq, SetExceptionBreakpointsRequestArguments args = null) :
            base(aSeq, "setExceptionBreakpoints", args)
        { }
        /// <summary>
        /// Dispatches to the setExceptionBreakpoints overload of ProcessRequest.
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

    /// <summary>
    /// Arguments for assigning a value to an expression. frameId is nullable, so "no frame given"
    /// stays null instead of becoming frame 0.
    /// </summary>
    public class SetExpressionRequestArguments : RequestArguments
    {
        public string expression;
        public string value;
        public int? frameId;
        /// <summary>
        /// Reference type that stays null when the request carries no format.
        /// </summary>
        public ValueFormat format;

        public SetExpressionRequestArguments() : base()
        { }
    }

    /// <summary>
    /// Has no typed accessor; the arguments are held only by the base class.
    /// </summary>
    public class SetExpressionRequest : Request
    {
        public SetExpressionRequest(SetExpressionRequestArguments args = null) :
            base("setExpression", args)
        { }
        public SetExpressionRequest(int aSeq, SetExpressionRequestArguments args = null) :
            base(aSeq, "setExpression", args)
        { }
        /// <summary>
        /// Dispatches to the setExpression overload of ProcessRequest.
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

    public class SetFunctionBreakpointsRequestArguments : RequestArguments
    {
        /// <summary>
        /// Same shape as the other breakpoint arrays: null and empty are kept apart.
        /// </summary>
        public FunctionBreakpoint[] breakpoints;

        public SetFunctionBreakpointsRequestArguments() : base()
        { }
    }

    public class SetFunctionBreakpointsRequest : Request
    {
        [JsonIgnore]
        public SetFunctionBreakpointsRequestArguments TypedArguments { get; set; }
        public override RequestArguments Arguments
        {
            get { return TypedArguments; }
            // The cast enforces the function-breakpoint argument type.
            set { TypedArguments = (SetFunctionBreakpointsRequestArguments)value; }
        }


        public SetFunctionBreakpointsRequest(SetFunctionBreakpointsRequestArguments args = null) :
            base("setFunctionBreakpoints", args)
        { }
        public SetFunctionBreakpointsRequest(int aSeq, SetFunctionBreakpointsRequestArguments args = null) :
            base(aSeq, "setFunctionBreakpoints", args)
        { }
        /// <summary>
        /// Dispatches to the setFunctionBreakpoints overload of ProcessRequest.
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

    public class SetInstructionBreakpointsRequestArguments : RequestArguments
    {
        /// <summary>
        /// Instruction breakpoints sent as one array; may be null.
        /// </summary>
        public InstructionBreakpoint[] breakpoints;

        public SetInstructionBreakpointsRequestArguments() : base()
        { }
    }

    /// <summary>
    /// Has no TypedArguments override, so the arguments reach only the base constructor.
    /// </summary>
    public class SetInstructionBreakpointsRequest : Request
    {
        public SetInstructionBreakpointsRequest(SetInstructionBreakpointsRequestArguments args = null) :
            base("setInstructionBreakpoints", args)
        { }
        public SetInstructionBreakpointsRequest(int aSeq, SetInstructionBreakpointsRequestArguments args = null) :
            base(aSeq, "setInstructionBreakpoints", args)
        { }
        /// <summary>
        /// Dispatches to the setInstructionBreakpoints overload of ProcessRequest.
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

    public class SetVariableRequestArguments : RequestArguments
    {
        /// <summary>
        /// Non-nullable int, so a missing reference arrives as 0.
        /// </summary>
        public int variablesReference;
        public string name;
        public string value;
        /// <summary>
        /// Null when the request sends no format.
        /// </summary>
        public ValueFormat format;

        public SetVariableRequestArguments() : base()
        { }
    }

    public class SetVariableRequest : Request
    {
        [JsonIgnore]
        public SetVariableRequestArguments TypedArguments { get; set; }
        public override RequestArguments Arguments
        {
            get { return TypedArguments; }
            // Non-matching argument types throw at this cast.
            set { TypedArguments = (SetVariableRequestArguments)value; }
        }


        public SetVariableRequest(SetVariableRequestArguments args = null) :
            base("setVariable", args)
        { }
        public SetVariableRequest(int aSeq, SetVariableRequestArguments args = null) :
            base(aSeq, "setVariable", args)
        { }
        /// <summary>
        /// Dispatches to the setVariable overload of ProcessRequest.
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

    public class SourceRequestArguments : RequestArguments
    {
        /// <summary>
        /// Holds both a Source object and a bare sourceReference. sourceReference is a plain int,
        /// so it reads as 0 whenever only source is sent.
        /// </summary>
        public Source source;
        public int sourceReference;

        public SourceRequestArguments() : base()
        { }
    }

    public class SourceRequest : Request
    {
        [JsonIgnore]
        public SourceRequestArguments TypedArguments { get; set; }
        public override RequestArguments Arguments
        {
            get { return TypedArguments; }
            // The cast admits only SourceRequestArguments or null.
            set { TypedArguments = (SourceRequestArguments)value; }
        }


        public SourceRequest(SourceRequestArguments args = null) :
            base("source", args)
        { }
        public SourceRequest(int aSeq, SourceRequestArguments args = null) :
            base(aSeq, "source", args)
        { }
        /// <summary>
        /// Dispatches to the source overload of ProcessRequest.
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

    public class StackTraceRequestArguments : RequestArguments
    {
        public int threadId;
        /// <summary>
        /// startFrame and levels are nullable, so "from the top" and "all levels" can arrive as
        /// null, distinct from an explicit 0.
        /// </summary>
        public int? startFrame;
        public int? levels;
        /// <summary>
        /// Reference type; null when no frame format is requested.
        /// </summary>
        public StackFrameFormat format;

        public StackTraceRequestArguments() : base()
        { }
    }

    public class StackTraceRequest : Request
    {
        [JsonIgnore]
        public StackTraceRequestArguments TypedArguments { get; set; }
        public override RequestArguments Arguments
        {
            get { return TypedArguments; }
            // Only StackTraceRequestArguments or null pass this cast.
            set { TypedArguments = (StackTraceRequestArguments)value; }
        }

        public StackTraceRequest(StackTraceRequestArguments args = null) :
            base("stackTrace", args)
        { }
        public StackTraceRequest(int aSeq, StackTraceRequestArguments args = null) :
            base(aSeq, "stackTrace", args)
        { }
        /// <summary>
        /// Dispatches to the stackTrace overload of ProcessRequest.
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

    public class StepBackRequestArguments : RequestArguments
    {
        /// <summary>
        /// Same layout as the next-request arguments: a required thread plus an optional
        /// granularity.
        /// </summary>
        public int threadId;
        public SteppingGranularity? granularity;

        public StepBackRequestArguments() : base()
        { }
    }

    public class StepBackRequest : Request
    {
        [JsonIgnore]
        public StepBackRequestArguments TypedArguments { get; set; }
        public override RequestArguments Arguments
        {
            get { return TypedArguments; }
            // The cast throws for any other argument type.
            set { TypedArguments = (StepBackRequestArguments)value; }
        }


        public StepBackRequest(StepBackRequestArguments args = null) :
            base("stepBack", args)
        { }
        public StepBackRequest(int aSeq, StepBackRequestArguments args = null) :
            base(aSeq, "stepBack", args)
        { }
        /// <summary>
        /// Dispatches to the stepBack overload of ProcessRequest.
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

    public class StepInRequestArguments : RequestArguments
    {
        public int threadId;
        /// <summary>
        /// Nullable, so a step-in without a chosen target keeps null rather than target 0.
        /// </summary>
        public int? targetId;
        public SteppingGranularity? granularity;

        public StepInRequestArguments() : base()
        { }
    }

    public class StepInRequest : Request
    {
        [JsonIgnore]
        public StepInRequestArguments TypedArguments { get; set; }
        public override RequestArguments Arguments
        {
            get { return TypedArguments; }
            // Routes the base Arguments into the typed slot, rejecting other argument classes.
            set { TypedArguments = (StepInRequestArguments)value; }
        }


        public StepInRequest(StepInRequestArguments args = null) :
            base("stepIn", args)
        { }
        public StepInRequest(int aSeq, StepInRequestArguments args = null) :
            base(aSeq, "stepIn", args)
        { }
        /// <summary>
        /// Dispatches to the stepIn overload of ProcessRequest.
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

    public class StepInTargetsRequestArguments : RequestArguments
    {
        /// <summary>
        /// Plain int frame id; absent means 0.
        /// </summary>
        public int frameId;

        public StepInTargetsRequestArguments() : base()
        { }
    }

    /// <summary>
    /// No typed accessor here; the arguments reach only the base constructor.
    /// </summary>
    public class StepInTargetsRequest : Request
    {
        public StepInTargetsRequest(StepInTargetsRequestArguments args = null) :
            base("stepInTargets", args)
        { }
        public StepInTargetsRequest(int aSeq, StepInTargetsRequestArguments args = null) :
            base(aSeq, "stepInTargets", args)
        { }
        /// <summary>
        /// Dispatches to the stepInTargets overload of ProcessRequest.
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

    public class StepOutRequestArguments : RequestArguments
    {
        public int threadId;
        /// <summary>
        /// Nullable granularity, left null when it is not sent.
        /// </summary>
        public SteppingGranularity? granularity;

        public StepOutRequestArguments() : base()
        { }
    }

    public class StepOutRequest : Request
    {
        [JsonIgnore]
        public StepOutRequestArguments TypedArguments { get; set; }
        public override RequestArguments Arguments
        {
            get { return TypedArguments; }
            // The cast accepts only StepOutRequestArguments or null.
            set { TypedArguments = (StepOutRequestArguments)value; }
        }


        public StepOutRequest(StepOutRequestArguments args = null) :
            base("stepOut", args)
        { }
        public StepOutRequest(int aSeq, StepOutRequestArguments args = null) :
            base(aSeq, "stepOut", args)
        { }
        /// <summary>
        /// Dispatches to the stepOut overload of ProcessRequest.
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

    public class TerminateRequestArguments : RequestArguments
    {
        /// <summary>
        /// Three-state flag: null when the client sends nothing, otherwise an explicit true or
        /// false.
        /// </summary>
        public bool? restart;

        public TerminateRequestArguments() : base()
        { }
    }
}
