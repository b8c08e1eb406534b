/*
 * Defines the DAP "thread" event, reporting a reason string for the thread with the given
 * threadId.
 */
using QuaveVel.DebugAdapterProtocol.Protocol;

namespace QuaveVel.DebugAdapterProtocol.Events
{

    public class ThreadEventBody : EventBody
    {
        public string reason;
        public int threadId;
    }

    public class ThreadEvent : Event
    {
        public ThreadEvent(ThreadEventBody body)
            : base("thread", body)
        { }
    }
}
