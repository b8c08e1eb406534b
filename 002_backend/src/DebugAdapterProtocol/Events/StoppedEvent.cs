/*
 * Defines the DAP "stopped" event; its body gives the stop reason with an optional description,
 * thread, focus hint, text and whether all threads stopped.
 */
using QuaveVel.DebugAdapterProtocol.Protocol;

namespace QuaveVel.DebugAdapterProtocol.Events
{
    public class StoppedEventBody : EventBody
    {
        public string reason;
        public string description;
        public int? threadId;
        public bool? preserveFocusHint;
        public string text;
        public bool? allThreadsStopped;
    };
    public class StoppedEvent : Event
    {
        public StoppedEvent(StoppedEventBody body)
            : base("stopped", body)
        { }
    }
}
