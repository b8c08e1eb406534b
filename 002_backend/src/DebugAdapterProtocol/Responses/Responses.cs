using QuaveVel.DebugAdapterProtocol.Protocol;
using QuaveVel.DebugAdapterProtocol.Types;

namespace QuaveVel.DebugAdapterProtocol.Responses
{
    /// <summary>
    /// Each response type only passes the request it answers to the Response base and adds no state
    /// of its own.
    /// </summary>
    public class InitializeResponse : Response
    {
        public InitializeResponse(Request req) : base(req)
        {
        }
    }

    public class LaunchResponse : Response
    {
        public LaunchResponse(Request req) : base(req)
        {
        }
    }

    public class AttachResponse : Response
    {
        public AttachResponse(Request req) : base(req)
        {
        }
    }

    public class ConfigurationDoneResponse : Response
    {
        public ConfigurationDoneResponse(Request req) : base(req)
        {
        }
    }

    public class DisconnectResponse : Response
    {
        public DisconnectResponse(Request req) : base(req)
        {
        }
    }

    /// <summary>
    /// Body types carry the response payload. Nullable members keep "not stated" distinct from
    /// false or zero.
    /// </summary>
    class ContinueResponseBody : ResponseBody
    {
        public bool? allThreadsContinued;
    }

    public class ContinueResponse : Response
    {
        public ContinueResponse(Request req) : base(req)
        {
        }
    }

    public class NextResponse : Response
    {
        public NextResponse(Request req) : base(req)
        {
        }
    }

    public class PauseResponse : Response
    {
        public PauseResponse(Request req) : base(req)
        {
        }
    }

    public class RestartFrameResponse : Response
    {
        public RestartFrameResponse(Request req) : base(req)
        {
        }
    }

    class ScopesResponseBody : ResponseBody
    {
        public Scope[] scopes;
    }

    public class ScopesResponse : Response
    {
        public ScopesResponse(Request req) : base(req)
        {
        }
    }

    /// <summary>
    /// One entry per requested breakpoint, in the same order, so the client can pair each result
    /// with its request.
    /// </summary>
    class SetBreakpointsResponseBody : ResponseBody
    {
        public Breakpoint[] breakpoints;
    }

    public class SetBreakpointsResponse : Response
    {
        public SetBreakpointsResponse(Request req) : base(req)
        {
        }
    }

    class EvaluateResponseBody : ResponseBody
    {
        public string result;
        public string type;
        public VariablePresentationHint presentationHint;
        /// <summary>
        /// Zero means the result has no children. A positive value is a handle the client sends
        /// back to fetch them.
        /// </summary>
        public int variablesReference;
        public int? namedVariables;
        public int? indexedVariables;
        public string memoryReference;
    }

    public class EvaluateResponse : Response
    {
        public EvaluateResponse(Request req) : base(req)
        {
        }
    }

    class ExceptionInfoResponseBody : ResponseBody
    {
        public string exceptionId;
        public string description;
        public string breakMode;
        public ExceptionDetails details;
    }

    public class ExceptionInfoResponse : Response
    {
        public ExceptionInfoResponse(Request req) : base(req)
        {
        }
    }
}
