/*
 * Class-unload event request that is fixed to the CLASS_UNLOAD kind and the ALL suspend policy.
 */
namespace VelreNia.JDWP
{
    internal class JDWPClassUnloadRequest : JDWPEventRequest
    {
        internal JDWPClassUnloadRequest(JDWPVirtualMachine virtualMachine) : base(virtualMachine, JDWPEventKind.CLASS_UNLOAD, JDWPSuspendPolicy.ALL)
        {

        }
    }
}
