/*
 * Defines the DAP "progressUpdate" event, giving a new message or percentage for the progress
 * named by progressId.
 */
using QuaveVel.DebugAdapterProtocol.Protocol;

namespace QuaveVel.DebugAdapterProtocol.Events
{
    public class ProgressUpdateEventBody : EventBody
    {
        public string progressId;
        public string message;
        public int? percentage;
    }

    public class ProgressUpdateEvent : Event
    {
        public ProgressUpdateEvent(ProgressUpdateEventBody body)
            : base("progressUpdate", body)
        { }
    }
}
