/*
 * Defines the DAP "process" event, describing the debugged process by name, with optional process
 * id, locality, start method and pointer size.
 */
using QuaveVel.DebugAdapterProtocol.Protocol;

namespace QuaveVel.DebugAdapterProtocol.Events
{

    public class ProcessEventBody : EventBody
    {
        public string name;
        public int? systemProcessId;
        public bool? isLocalProcess;
        public string startMethod;
        public int? pointerSize;
    }

    public class ProcessEvent : Event
    {
        public ProcessEvent(ProcessEventBody body)
            : base("process", body)
        { }
    }
}
