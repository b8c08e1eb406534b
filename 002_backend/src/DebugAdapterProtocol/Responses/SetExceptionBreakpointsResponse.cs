/*
 * Response for setting exception breakpoints; its body, internal to the assembly, holds an array
 * of Types.Breakpoint.
 */
using QuaveVel.DebugAdapterProtocol.Protocol;

namespace QuaveVel.DebugAdapterProtocol.Responses
{
    class SetExceptionBreakpointsResponseBody : ResponseBody
    {
        public Types.Breakpoint[] breakpoints;
    }

    public class SetExceptionBreakpointsResponse : Response
    {
        public SetExceptionBreakpointsResponse(Request req) : base(req)
        {
        }
    }
}
