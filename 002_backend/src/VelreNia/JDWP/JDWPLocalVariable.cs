using System;

namespace VelreNia.JDWP
{
    /// <summary>
    /// JDWPLocalVariable
    /// </summary>
    internal class JDWPLocalVariable
    {
        /// <summary>
        /// Virtual machine
        /// </summary>
        private JDWPVirtualMachine m_virtualMachine;

        /// <summary>
        /// Method in which lives the local variable
        /// </summary>
        private JDWPMethod m_declaringMethod;

        /// <summary>
        /// Variable first code index
        /// </summary>
        private long m_codeIndex;

        /// <summary>
        /// Variable name
        /// </summary>
        private string m_name;

        /// <summary>
        /// Variable signature
        /// </summary>
        private string m_signature;

        /// <summary>
        /// Number of code indices, counted from m_codeIndex, over which the variable is in scope.
        /// </summary>
        private int m_length;

        /// <summary>
        /// Frame slot index sent in StackFrame GetValues requests to read this variable.
        /// </summary>
        private int m_slot;

        private bool m_isArgument;

        /// <summary>
        /// Variable slot
        /// </summary>
        internal int Slot
        {
            get
            {
                return m_slot;
            }
        }

        internal bool IsArgument
        {
            get
            {
                return m_isArgument;
            }
        }

        /// <summary>
        /// Variable name
        /// </summary>
        internal string Name
        {
            get
            {
                return m_name;
            }
        }

        internal long CodeIndex
        {
            get
            {
                return m_codeIndex;
            }
        }

        internal int Length
        {
            get
            {
                return m_length;
            }
        }

        /// <summary>
        /// Variable signature
        /// </summary>
        internal string Signature
        {
            get
            {
                return m_signature;
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="virtualMachine">JDWP virtual machine instance</param>
        /// <param name="declaringMethod">The method in which lives the local variable</param>
        /// <param name="codeIndex">Variable first code index</param>
        /// <param name="name">Variable name</param>
        /// <param name="signature">Variable signature</param>
        /// <param name="length">Variable code length</param>
        /// <param name="slot">Variable slot</param>
        /// <param name="isArg">Tell if the variable is an argument</param>
        internal JDWPLocalVariable(JDWPVirtualMachine virtualMachine, JDWPMethod declaringMethod, long codeIndex, string name, string signature, int length, int slot, bool isArg)
        {
            m_virtualMachine = virtualMachine;
            m_declaringMethod = declaringMethod;
            m_codeIndex = codeIndex;
            m_name = name;
            m_signature = signature;
            m_length = length;
            m_slot = slot;
            m_isArgument = isArg;
        }

        /// <summary>
        /// Get the variable type name
        /// </summary>
        /// <param name="typeName">Type name</param>
        internal void GetTypeName(out String typeName)
        {
            // The helper's success flag is discarded, so typeName is whatever the helper leaves
            // when the signature cannot be converted.
            JDWPUtils.GetTypeNameFromSignature(m_signature, out typeName);
        }

        /// <summary>
        /// Get the variable type
        /// </summary>
        /// <param name="type">Type</param>
        /// <returns>True on success, False otherwise</returns>
        internal Boolean GetJDWPType(out JDWPType type)
        {
            return m_virtualMachine.GetTypeFromSignature(m_signature, out type);
        }

        /// <summary>
        /// Tell if the variable is visible from the provided stack frame
        /// </summary>
        /// <param name="stackFrame">Stack frame</param>
        /// <param name="bVisible">Visibility flag</param>
        /// <returns>True if no error, False otherwise</returns>
        internal Boolean IsVisible(JDWPStackFrame stackFrame, out Boolean bVisible)
        {
            // A true result only means the frame and the variable belong to the same method and
            // the check could be made. The actual answer is in bVisible. False comes back when the
            // declaring method's location cannot be read or the frame is in another method.
            Boolean bRetVal = false;
            bVisible = false;
            Byte[] framTypeId = stackFrame.Location.ClassID, frameMethodID = stackFrame.Location.MethodID;
            Int64 frameCodeIndex = stackFrame.Location.CodeIndex;
            JDWPLocation declaringMethodLocation;
            if (m_declaringMethod.GetLocation(out declaringMethodLocation))
            {
                Byte[] variableTypeId = declaringMethodLocation.ClassID, variableMethodID = declaringMethodLocation.MethodID;
                // if frame and variable are from the same method
                if (JDWPUtils.IsSameID(framTypeId, variableTypeId) && JDWPUtils.IsSameID(frameMethodID, variableMethodID))
                {
                    // if variable visible
                    if (m_codeIndex <= frameCodeIndex && frameCodeIndex < (m_codeIndex + m_length))
                    {
                        bVisible = true;
                    }
                    // Success is reported even when the variable is out of scope, so "not visible"
                    // is kept separate from "different method".
                    bRetVal = true;
                }
            }
            return bRetVal;
        }

    }
}
