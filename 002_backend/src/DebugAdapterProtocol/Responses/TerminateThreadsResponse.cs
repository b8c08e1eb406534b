/*
 * Response to terminateThreads, constructed from the request it replies to.
 */
using QuaveVel.DebugAdapterProtocol.Protocol;

namespace QuaveVel.DebugAdapterProtocol.Responses
{
    public class TerminateThreadsResponse : Response
    {
        public TerminateThreadsResponse(Request req) : base(req)
        {
        }
    }
}
