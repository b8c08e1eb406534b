namespace VelreNia.JDWP
{
    internal class JDWPRefArrayType : JDWPRefType
    {
        internal JDWPRefArrayType(
            JDWPVirtualMachine virtualMachine,
            byte[] id,
            string signature,
            JDWPClassStatus status
            ) : base(virtualMachine, JDWPTypeTag.ARRAY, id, signature, status)
        {

        }

        /// <summary>
        /// The signature and status start as null and CLASS_STATUS_ERROR. Initialize replaces both
        /// with values from the debuggee.
        /// </summary>
        internal static bool Create(
            JDWPVirtualMachine virtualMachine,
            byte[] arrayID,
            out JDWPRefArrayType arrayType
            )
        {
            arrayType = new JDWPRefArrayType(virtualMachine, arrayID, null, JDWPClassStatus.CLASS_STATUS_ERROR);
            return arrayType.Initialize();
        }
    }
}
