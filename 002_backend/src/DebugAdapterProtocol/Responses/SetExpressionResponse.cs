/*
 * Response for setExpression; the body reports the new value and type, a presentation hint, and
 * optional child counts and a variables reference, null when not sent.
 */
using QuaveVel.DebugAdapterProtocol;
using QuaveVel.DebugAdapterProtocol.Protocol;

namespace QuaveVel.DebugAdapterProtocol.Responses
{
    class SetExpressionResponseBody : ResponseBody
    {
        public string value;
        public string type;
        public Types.VariablePresentationHint presentationHint;
        public int? variablesReference;
        public int? namedVariables;
        public int? indexedVariables;
    };

    public class SetExpressionResponse : Response
    {
        public SetExpressionResponse(Request req) : base(req)
        {
        }
    }
}
