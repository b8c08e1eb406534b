/*
 * Response to a stepBack request, with no body type of its own.
 */
using QuaveVel.DebugAdapterProtocol.Protocol;

namespace QuaveVel.DebugAdapterProtocol.Responses
{
    public class StepBackResponse : Response
    {
        public StepBackResponse(Request req) : base(req)
        {
        }
    }
}
