/*
 * Response for setting instruction breakpoints, whose internal body holds the resulting Breakpoint
 * array built from the answered request.
 */
using QuaveVel.DebugAdapterProtocol.Protocol;

namespace QuaveVel.DebugAdapterProtocol.Responses
{
    class SetInstructionBreakpointsResponseBody : ResponseBody
    {
        public Types.Breakpoint[] breakpoints;
    }

    public class SetInstructionBreakpointsResponse : Response
    {
        public SetInstructionBreakpointsResponse(Request req) : base(req)
        {
        }
    }
}
