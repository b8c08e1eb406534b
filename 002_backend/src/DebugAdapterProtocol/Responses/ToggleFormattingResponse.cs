/*
 * Response to the toggle-formatting request, carrying no body fields of its own.
 */
using QuaveVel.DebugAdapterProtocol.Protocol;

namespace QuaveVel.DebugAdapterProtocol.Responses
{
    public class ToggleFormattingResponse : Response
    {
        public ToggleFormattingResponse(Request req) : base(req)
        {
        }
    }
}
