/*
 * Response to a stepOut request, built from the request it answers.
 */
using QuaveVel.DebugAdapterProtocol.Protocol;

namespace QuaveVel.DebugAdapterProtocol.Responses
{
    public class StepOutResponse : Response
    {
        public StepOutResponse(Request req) : base(req)
        {
        }
    }
}
