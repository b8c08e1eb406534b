/*
 * Defines the DAP "initialized" event, which always passes a null body.
 */
using QuaveVel.DebugAdapterProtocol.Protocol;

namespace QuaveVel.DebugAdapterProtocol.Events
{
    public class InitializedEvent : Event
    {
        public InitializedEvent()
            : base("initialized", null)
        { }
    }
}
