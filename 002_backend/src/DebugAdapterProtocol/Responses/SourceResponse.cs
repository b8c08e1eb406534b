/*
 * Response carrying source text: the body holds the content string and an optional mime type.
 */
using QuaveVel.DebugAdapterProtocol.Protocol;

namespace QuaveVel.DebugAdapterProtocol.Responses
{
    class SourceResponseBody : ResponseBody {
        public string content;
        public string mimeType;
    }

    public class SourceResponse : Response
    {
        public SourceResponse(Request req) : base(req)
        {
        }
    }
}
