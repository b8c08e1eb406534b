/*
 * Reference value for a JDWP class object, tagged CLASS_OBJECT with the generic REFERENCE type.
 */
using QuaveVel.Common;

namespace VelreNia.JDWP
{
    internal class JDWPRefClassValue: JDWPRefValue
    {
        internal JDWPRefClassValue(JDWPVirtualMachine virtualMachine, byte[] objectID)
            :base(virtualMachine,JDWPTag.CLASS_OBJECT,JDWPTypeEnum.REFERENCE,objectID)
        {
        }
    }
}
