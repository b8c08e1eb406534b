/*
 * Defines the DAP "continued" event, carrying the given ContinuedEventBody through the base Event.
 */
using QuaveVel.DebugAdapterProtocol.Protocol;

namespace QuaveVel.DebugAdapterProtocol.Events
{
    public class ContinuedEvent : Event
    {
        public ContinuedEvent(ContinuedEventBody body) 
            : base("continued", body)
        { }
    }
}
