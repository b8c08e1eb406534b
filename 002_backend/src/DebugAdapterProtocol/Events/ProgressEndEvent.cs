/*
 * Defines the DAP "progressEnd" event, closing the progress identified by progressId with an
 * optional final message.
 */
using QuaveVel.DebugAdapterProtocol.Protocol;

namespace QuaveVel.DebugAdapterProtocol.Events
{
    public class ProgressEndEventBody : EventBody
    {
        public string progressId;
        public string message;
    }

    public class ProgressEndEvent : Event
    {
        public ProgressEndEvent(ProgressEndEventBody body)
            : base("progressEnd", body)
        { }
    }
}
