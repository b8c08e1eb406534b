/*
 * Response to the calvavo request, built from the request it answers, with an empty internal body
 * type.
 */
using QuaveVel.DebugAdapterProtocol.Protocol;
using QuaveVel.Errors;

namespace QuaveVel.DebugAdapterProtocol.Requests
{
    public class CalvaVoResponse : Response
    {
        public CalvaVoResponse(Request req) : base(req)
        {
        }
    }
    class CalvaVoResponseBody : ResponseBody
    { }
}
