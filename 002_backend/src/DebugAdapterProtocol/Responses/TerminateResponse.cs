/*
 * Response to a terminate request; it defines no body fields of its own.
 */
using QuaveVel.DebugAdapterProtocol.Protocol;

namespace QuaveVel.DebugAdapterProtocol.Responses
{
    public class TerminateResponse : Response
    {
        public TerminateResponse(Request req) : base(req)
        {
        }
    }
}
