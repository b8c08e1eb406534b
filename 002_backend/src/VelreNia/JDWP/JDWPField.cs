using System;

namespace VelreNia.JDWP
{
    /// <summary>
    /// JDWPField
    /// </summary>
    internal class JDWPField : JDWPTypeComponent
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="virtualMachine">JDWP virtual machine instance</param>
        /// <param name="declaringTypeTag">Declaring type tag</param>
        /// <param name="declaringTypeID">Declaring type id</param>
        /// <param name="fieldID">Field id</param>
        /// <param name="name">Member name</param>
        /// <param name="signature">Member signature</param>
        /// <param name="modifiers">Member modifiers</param>
        internal JDWPField(JDWPVirtualMachine virtualMachine, JDWPTypeTag declaringTypeTag, Byte[] declaringTypeID, Byte[] fieldID, String name, String signature, Int32 modifiers)
            : base(virtualMachine, declaringTypeTag, declaringTypeID, fieldID, name, signature, modifiers)
        {
        }

        /// <summary>
        /// Get the JDWP type instance interpreting the signature.
        /// </summary>
        /// <param name="type">Type instance</param>
        /// <returns>True on success, False otherwise</returns>
        internal Boolean GetJDWPType(out JDWPType type)
        {
            // The type is resolved through the virtual machine from the field's signature string.
            // The result is false when the VM cannot map that signature, so callers must check it
            // before using type.
            return m_virtualMachine.GetTypeFromSignature(m_signature, out type);
        }
    }
}
