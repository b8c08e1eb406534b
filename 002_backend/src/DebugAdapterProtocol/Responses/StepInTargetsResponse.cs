/*
 * Response listing the step-in targets available, held as a StepInTarget array in an internal body
 * type.
 */
using QuaveVel.DebugAdapterProtocol.Protocol;

namespace QuaveVel.DebugAdapterProtocol.Responses
{
    class StepInTargetsResponseBody : ResponseBody
    {
        public Types.StepInTarget[] targets;
    }

    public class StepInTargetsResponse : Response
    {
        public StepInTargetsResponse(Request req) : base(req)
        {
        }
    }
}
