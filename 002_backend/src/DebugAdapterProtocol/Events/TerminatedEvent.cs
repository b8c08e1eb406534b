/*
 * Defines the DAP "terminated" event; restart is typed object, so any value can be passed back
 * with it.
 */
using QuaveVel.DebugAdapterProtocol.Protocol;

namespace QuaveVel.DebugAdapterProtocol.Events
{

    public class TerminatedEventBody : EventBody
    {
        public object restart;
    }

    public class TerminatedEvent : Event
    {
        public TerminatedEvent(TerminatedEventBody body)
            : base("terminated", body)
        { }
    }
}
