/*
 * Breakpoint event request that hands the BREAKPOINT kind and the ALL suspend policy to the base
 * JDWPEventRequest constructor.
 */
namespace VelreNia.JDWP
{
    internal class JDWPBreakpointRequest : JDWPEventRequest
    {
        internal JDWPBreakpointRequest(JDWPVirtualMachine virtualMachine) : base(virtualMachine, JDWPEventKind.BREAKPOINT, JDWPSuspendPolicy.ALL)
        {
        }
    }
}
