/*
 * Defines the DAP "progressStart" event. Its progressId names the progress that later
 * progressUpdate and progressEnd events refer to, along with a title, optional message and
 * percentage.
 */
using QuaveVel.DebugAdapterProtocol.Protocol;

namespace QuaveVel.DebugAdapterProtocol.Events
{
    public class ProgressStartEventBody : EventBody
    {
        public string progressId;
        public string title;
        public int? requestId;
        public bool? cancellable;
        public string message;
        public int? percentage;
    }

    public class ProgressStartEvent : Event
    {
        public ProgressStartEvent(ProgressStartEventBody body)
            : base("progressStart", body)
        { }
    }

}
