/*
 * Response for stackTrace; the body lists StackFrame entries and a nullable totalFrames count of
 * all frames available.
 */
using QuaveVel.DebugAdapterProtocol.Protocol;
using QuaveVel.DebugAdapterProtocol.Types;

namespace QuaveVel.DebugAdapterProtocol.Responses
{
    class StackTraceResponseBody : ResponseBody
    {
        public StackFrame[] stackFrames;
        public int? totalFrames;
    }

    public class StackTraceResponse : Response
    {
        public StackTraceResponse(Request req) : base(req)
        {
        }
    }
}
