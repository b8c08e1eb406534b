/*
 * Defines the DAP "output" event. Its body carries the output text with an optional category,
 * group, source location, variables reference and free-form data; nullable fields stay null when
 * unused.
 */
using QuaveVel.DebugAdapterProtocol.Protocol;
using QuaveVel.DebugAdapterProtocol.Types;

namespace QuaveVel.DebugAdapterProtocol.Events
{
    public class OutputEventBody : EventBody
    {
        public string category;
        public string output;
        public string group;
        public int? variablesReference;
        public Source source;
        public int? line;
        public int? column;
        public object data;
    }

    public class OutputEvent : Event
    {
        public OutputEvent(OutputEventBody body)
            : base("output", body)
        { }
    }
}
