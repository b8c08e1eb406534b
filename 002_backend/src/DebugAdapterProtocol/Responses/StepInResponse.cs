/*
 * Response to a stepIn request, with no body type of its own.
 */
using QuaveVel.DebugAdapterProtocol.Protocol;

namespace QuaveVel.DebugAdapterProtocol.Responses
{
    public class StepInResponse : Response
    {
        public StepInResponse(Request req) : base(req)
        {
        }
    }
}
