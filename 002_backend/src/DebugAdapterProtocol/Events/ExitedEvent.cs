/*
 * Defines the DAP "exited" event, whose body carries the exit code of the debugged program.
 */
using QuaveVel.DebugAdapterProtocol.Protocol;

namespace QuaveVel.DebugAdapterProtocol.Events
{ 
    public class ExitedEventBody : EventBody
    {
        public int exitCode;
    }

    public class ExitedEvent : Event
    {
        public ExitedEvent(ExitedEventBody body) 
            : base("exited", body)
        { }
    }
}
