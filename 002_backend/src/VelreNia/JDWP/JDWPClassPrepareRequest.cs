/*
 * Class-prepare event request that gives its base the CLASS_PREPARE kind and the ALL suspend
 * policy.
 */
namespace VelreNia.JDWP
{
    internal class JDWPClassPrepareRequest : JDWPEventRequest
    {
        internal JDWPClassPrepareRequest(JDWPVirtualMachine virtualMachine) : base(virtualMachine, JDWPEventKind.CLASS_PREPARE, JDWPSuspendPolicy.ALL)
        {
        }
    }
}
