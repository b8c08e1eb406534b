namespace VelreNia.JDWP
{
    internal class JDWPRefClassType : JDWPRefType
    {
        internal JDWPRefClassType(
            JDWPVirtualMachine virtualMachine,
            byte[] id,
            string signature,
            JDWPClassStatus status
            )
            : base(virtualMachine, JDWPTypeTag.CLASS, id, signature, status)
        {

        }

        /// <summary>
        /// The signature and status start as null and CLASS_STATUS_ERROR. Initialize replaces both
        /// with values from the debuggee.
        /// </summary>
        internal static bool Create(
            JDWPVirtualMachine virtualMachine,
            byte[] classID,
            out JDWPRefClassType classType
            )
        {
            classType = new JDWPRefClassType(virtualMachine, classID, null, JDWPClassStatus.CLASS_STATUS_ERROR);
            return classType.Initialize();
        }
    }
}
