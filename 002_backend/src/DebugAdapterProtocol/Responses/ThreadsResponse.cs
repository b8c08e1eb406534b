/*
 * Response for the threads request; its internal body holds the Thread array, where Thread
 * resolves to the protocol type imported from Types.
 */
using QuaveVel.DebugAdapterProtocol.Protocol;
using QuaveVel.DebugAdapterProtocol.Types;

namespace QuaveVel.DebugAdapterProtocol.Responses
{
    class ThreadsResponseBody : ResponseBody
    {
        public Thread[] threads;
    }

    public class ThreadsResponse : Response
    {
        public ThreadsResponse(Request req) : base(req)
        {
        }
    }
}
