/*
 * Defines the DAP "module" event; its body pairs a reason string with the Module it concerns.
 */
using QuaveVel.DebugAdapterProtocol.Protocol;
using QuaveVel.DebugAdapterProtocol.Types;

namespace QuaveVel.DebugAdapterProtocol.Events
{

    public class ModuleEventBody : EventBody
    {
        public string reason;
        public Module module;
    }

    public class ModuleEvent : Event
    {
        public ModuleEvent(ModuleEventBody body)
            : base("module", body)
        { }
    }
}
