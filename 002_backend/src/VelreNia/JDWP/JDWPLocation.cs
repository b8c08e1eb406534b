using System;

namespace VelreNia.JDWP
{
    /// <summary>
    /// JDWPLocation
    /// </summary>
    internal class JDWPLocation
    {
        /// <summary>
        /// Virtual machine
        /// </summary>
        private JDWPVirtualMachine m_virtualMachine;

        /// <summary>
        /// Type tag
        /// </summary>
        private JDWPTypeTag m_typeTag;

        /// <summary>
        /// Class ID
        /// </summary>
        private Byte[] m_classID;

        /// <summary>
        /// Method ID
        /// </summary>
        private Byte[] m_methodID;

        /// <summary>
        /// Code index
        /// </summary>
        private Int64 m_codeIndex;

        /// <summary>
        /// Type tag
        /// </summary>
        internal JDWPTypeTag TypeTag
        {
            get
            {
                return m_typeTag;
            }
        }

        /// <summary>
        /// Class ID
        /// </summary>
        internal Byte[] ClassID
        {
            get
            {
                return m_classID;
            }
        }

        /// <summary>
        /// Method ID
        /// </summary>
        internal Byte[] MethodID
        {
            get
            {
                return m_methodID;
            }
        }

        /// <summary>
        /// Code index
        /// </summary>
        internal Int64 CodeIndex
        {
            get
            {
                return m_codeIndex;
            }
        }
        
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="virtualMachine">JDWP virtual machine instance</param>
        /// <param name="typeTag">Type tag </param>
        /// <param name="classID">Class ID</param>
        /// <param name="methodID">Method ID</param>
        /// <param name="codeIndex">Code index</param>
        internal JDWPLocation(JDWPVirtualMachine virtualMachine, JDWPTypeTag typeTag, Byte[] classID, Byte[] methodID, Int64 codeIndex)
        {
            m_virtualMachine = virtualMachine;
            m_typeTag = typeTag;
            m_classID = classID;
            m_methodID = methodID;
            m_codeIndex = codeIndex;
        }

        /// <summary>
        /// Get the location's declaring type
        /// </summary>
        /// <param name="refType">Reference type's instance</param>
        /// <returns>True if no error, False otherwise</returns>
        internal Boolean GetDeclaringType(out JDWPRefType refType)
        {
            // The type tag is passed along with the class ID to resolve the reference type.
            // Nothing is cached, so each call asks the VM again.
            return m_virtualMachine.GetRefTypeFromID(m_typeTag, m_classID, out refType);
        }

        /// <summary>
        /// Get the location's method
        /// </summary>
        /// <param name="method">Method's instance</param>
        /// <returns>True if no error, False otherwise</returns>
        internal Boolean GetMethod(out JDWPMethod method)
        {
            Boolean bRetVal = false;
            // Reset first so method is null when the declaring type cannot be found. The method
            // lookup runs only after the type is resolved.
            method = null;

            JDWPRefType refType;
            if (GetDeclaringType(out refType) && refType.GetMethodFromID(m_methodID, out method))
            {
                bRetVal = true;
            }
            return bRetVal;
        }

        /// <summary>
        /// Get the current line number
        /// </summary>
        /// <param name="lineNo">Line number</param>
        /// <returns>True if no error, False otherwise</returns>
        internal Boolean GetLineNumber(out Int32 lineNo)
        {
            Boolean bRetVal = false;
            // A line number of -1 is left when the method cannot be resolved. Otherwise the
            // method's code-index lookup decides the value.
            lineNo = -1;
            JDWPMethod method;
            if (GetMethod(out method))
            {
                bRetVal = method.FindLineNumberByCodeIndex(m_codeIndex, out lineNo);
            }
            return bRetVal;
        }

        /// <summary>
        /// Get the declaring type source name
        /// </summary>
        /// <param name="sourceName">Source name</param>
        /// <returns>True if no error, False otherwise</returns>
        internal Boolean GetSourceName(out String sourceName)
        {
            Boolean bRetVal = false;
            // Empty name and false are left when the declaring type cannot be resolved.
            sourceName = String.Empty;

            JDWPRefType refType;
            if (GetDeclaringType(out refType))
            {
                bRetVal = refType.GetSourceName(out sourceName);
            }
            return bRetVal;
        }
        /// <summary>
        /// Produces the declaring type's readable name from its signature. No source file or line
        /// number is included.
        /// </summary>
        internal Boolean GetLocationString(out String strLocation)
        {
            Boolean bRetVal = false;
            strLocation = String.Empty;

            JDWPRefType refType;
            if (GetDeclaringType(out refType))
            {
                bRetVal = JDWPUtils.GetTypeNameFromSignature(refType.Signature, out strLocation);
            }
            return bRetVal;
        }
    }
}
