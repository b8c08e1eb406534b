/*
 * Response for setVariable; its body gives the new value and type plus nullable child counts and a
 * variables reference for structured values.
 */
using QuaveVel.DebugAdapterProtocol.Protocol;

namespace QuaveVel.DebugAdapterProtocol.Responses
{
    class SetVariableResponseBody : ResponseBody
    {
        public string value;
        public string type;
        public int? variablesReference;
        public int? namedVariables;
        public int? indexedVariables;
    };

    public class SetVariableResponse : Response
    {
        public SetVariableResponse(Request req) : base(req)
        {
        }
    }
}
