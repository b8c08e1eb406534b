/*
 * Response for setting data breakpoints, with an internal body type holding the resulting
 * Breakpoint array.
 */
using QuaveVel.DebugAdapterProtocol.Protocol;
using QuaveVel.DebugAdapterProtocol.Types;

namespace QuaveVel.DebugAdapterProtocol.Responses
{
    class SetDataBreakpointsResponseBody : ResponseBody
    {
        public Breakpoint[] breakpoints;
    }

    public class SetDataBreakpointsResponse : Response
    {
        public SetDataBreakpointsResponse(Request req) : base(req)
        {
        }
    }
}
