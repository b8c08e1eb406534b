using QuaveVel.DebugAdapterProtocol.Protocol;
using QuaveVel.DebugAdapterProtocol.Types;

namespace QuaveVel.DebugAdapterProtocol.Events
{
    public class ContinuedEventBody : EventBody
    {
        public int threadId;
        public bool? allThreadsContinued;
    }

    public class CapabilitiesEventBody : EventBody
    {
        public Capabilities capabilities;
    }

    public class CapabilitiesEvent : Event
    {
        public CapabilitiesEvent(CapabilitiesEventBody body)
            : base("capabilities", body)
        { }
    }

    public class BreakpointEventBody : EventBody
    {
        public string reason;
        public Breakpoint breakpoint;
    }

    public class BreakpointEvent : Event
    {
        public BreakpointEvent(BreakpointEventBody body)
            : base("breakpoint", body)
        { }
    }
}

namespace QuaveVel.VsCodeDebuggerAdapter.Server
{
    /// <summary>
    /// Body of the custom 'calvavo' event; 'type' tells the client what it reports.
    /// </summary>
    internal class CalvaVoEventBody : EventBody
    {
        /// <summary>
        /// All custom notifications share the 'calvavo' event name. This string is what tells them
        /// apart: "configComplete" or "jdwpListener".
        /// </summary>
        public string type;

        internal CalvaVoEventBody(string typ)
        {
            type = typ;
        }
    }

    /// <summary>
    /// Sent once the configuration is done: the database may run the debugged code.
    /// </summary>
    internal class ConfigCompleteEventBody : CalvaVoEventBody
    {
        internal ConfigCompleteEventBody() : base("configComplete")
        { }
    }

    /// <summary>
    /// Sent after launch/attach: the address and port the JDWP listener got, where the database has to connect.
    /// </summary>
    internal class JDWPListenerEventBody : CalvaVoEventBody
    {
        public string address;
        public int port;

        /// <summary>
        /// The address and port are sent as given. The base constructor fixes the type to
        /// "jdwpListener".
        /// </summary>
        internal JDWPListenerEventBody(string addr, int prt) : base("jdwpListener")
        {
            address = addr;
            port = prt;
        }
    }

    /// <summary>
    /// The custom 'calvavo' event of the adapter.
    /// </summary>
    internal class CalvaVoEvent : Event
    {
        /// <summary>
        /// The event name is fixed for every body type, so a new notification needs a new body
        /// subclass with its own type string, not a new event.
        /// </summary>
        internal CalvaVoEvent(CalvaVoEventBody body)
            : base("calvavo", body)
        { }
    }
}
