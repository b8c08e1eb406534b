using QuaveVel.DebugAdapterProtocol.Protocol;

namespace QuaveVel.DebugAdapterProtocol.Responses
{
    /// <summary>
    /// The order must follow the request, because element i answers request breakpoint i. Do not
    /// sort or filter.
    /// </summary>
    class SetFunctionBreakpointsResponseBody : ResponseBody
    {
        // Information about the breakpoints.The array elements correspond to the elements of the 'breakpoints'
        // array.
        public Types.Breakpoint[] breakpoints;
    }

    public class SetFunctionBreakpointsResponse : Response
    {
        public SetFunctionBreakpointsResponse(Request req) : base(req)
        {
        }
    }
}
