namespace VelreNia.JDWP
{
    /// <summary>
    /// This is a base class inherited by JDWPField and JDWPMethod
    /// The core idea about designing class Field, Method and etc directly comes from OJDWP protocol
    /// </summary>
    internal class JDWPTypeComponent
    {
        /// <summary>
        /// Constructor for internal class, it cannot be instantiated outside this assembly
        /// </summary>
        internal JDWPTypeComponent(JDWPVirtualMachine virtualMachine, JDWPTypeTag declaringTypeTag, byte[] declaringTypeID, byte[] id, string name, string signature, int modifiers)
        {
            // All arguments are stored as given; the byte arrays are kept by reference, so later
            // changes by the caller show through ID.
            m_virtualMachine = virtualMachine;
            m_declaringTypeTag = declaringTypeTag;
            m_declaringTypeID = declaringTypeID;
            m_id = id;
            m_name = name;
            m_signature = signature;
            m_modifiers = modifiers;
        }

        /// <summary>
        /// readonly unique ID for the field
        /// </summary>
        internal byte[] ID => m_id;
        /// <summary>
        /// readonly name of the field
        /// </summary>
        internal string Name => m_name;

        // Protected member below
        /// <summary>
        /// The Virtual machine object which holds current type component object
        /// </summary>
        protected JDWPVirtualMachine m_virtualMachine;
        /// <summary>
        /// TypeTag, named as ClassTag
        /// </summary>
        protected JDWPTypeTag m_declaringTypeTag;
        /// <summary>
        /// ClassID
        /// </summary>
        protected byte[] m_declaringTypeID;
        /// <summary>
        /// unique ID for the field
        /// </summary>
        protected byte[] m_id;
        /// <summary>
        /// name of the field
        /// </summary>
        protected string m_name;
        /// <summary>
        /// As defined in JLS Section 4.3.2.
        /// </summary>
        protected string m_signature;
        /// <summary>
        /// field modifier bitmask defined in class JDWPConstantsDef
        /// </summary>
        protected int m_modifiers;
    }
}
