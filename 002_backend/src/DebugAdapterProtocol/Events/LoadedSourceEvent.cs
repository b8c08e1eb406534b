/*
 * Defines the DAP "loadedSource" event, whose body pairs a reason string with the Source it
 * concerns.
 */
using QuaveVel.DebugAdapterProtocol.Protocol;
using QuaveVel.DebugAdapterProtocol.Types;

namespace QuaveVel.DebugAdapterProtocol.Events
{

    public class LoadedSourceEventBody : EventBody
    {
        public string reason;
        public Source source;
    } 

    public class LoadedSourceEvent : Event
    {
        public LoadedSourceEvent(LoadedSourceEventBody body)
            : base("loadedSource", body)
        { }
    }
}
