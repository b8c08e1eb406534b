/*
 * Defines the DAP "invalidated" event; its body names the areas to refresh, optionally narrowed to
 * one thread or stack frame.
 */
using QuaveVel.DebugAdapterProtocol.Protocol;

namespace QuaveVel.DebugAdapterProtocol.Events
{
    public class InvalidatedEventBody : EventBody
    {
        public string[] areas;
        public int? threadId;
        public int? stackFrameId;
    }

    public class InvalidatedEvent : Event
    {
        public InvalidatedEvent(InvalidatedEventBody body)
            : base("invalidated", body)
        { }
    }
}
