/*
 * Provides the shared base for debugger values and the factory that creates them from JDWP reply
 * data. Each value holds the virtual machine connection, the wire tag, the object id, a type enum
 * and a PL/SQL flag. The reference type tag and type id are fetched from the VM only on demand,
 * with one ObjectReference.ReferenceType request whose result is cached in fields shared by TypeID
 * and GetJDWPType. Subclasses supply type-name, value-text and value-editing behaviour.
 * CreateObjectValue chooses the concrete wrapper: a reference family selected by the wire tag, or
 * a PL/SQL scalar, LOB, date or interval family selected by the type enum.
 */
using QuaveVel.Common;

namespace VelreNia.JDWP
{
    internal abstract class JDWPValue
    {
        protected JDWPVirtualMachine m_virtualMachine;
        protected JDWPTypeTag m_typeTag;
        /// <summary>
        /// Together with m_typeTag this is the lazily filled type cache; a null value means no
        /// ReferenceType reply has been read yet.
        /// </summary>
        protected byte[] m_typeID;
        protected JDWPTag m_tag;
        protected byte[] m_id;
        protected JDWPTypeEnum m_typeEnum;
        /// <summary>
        /// Set once by the constructor; reference wrappers pass false here.
        /// </summary>
        protected bool m_bPlsqlValue;



        /// <summary>
        /// The abstract members return false when the value or name cannot be produced or applied.
        /// </summary>
        internal abstract bool GetTypeName(out string strTypeName);
        internal abstract bool GetValue(out string strValue);
        internal abstract bool SetValue(string strValue);

        /// <summary>
        /// No VM round trip happens here; the type information stays unset until TypeID or
        /// GetJDWPType asks for it.
        /// </summary>
        internal JDWPValue(JDWPVirtualMachine virtualMachine, JDWPTag tag, byte[] id, JDWPTypeEnum typeEnum, bool bPlsqlValue)
        {
            m_virtualMachine = virtualMachine;
            m_tag = tag;
            m_id = id;
            m_typeEnum = typeEnum;
            m_bPlsqlValue = bPlsqlValue;
        }

        internal JDWPTag Tag
        {
            get { return m_tag; }
        }

        internal JDWPTypeEnum TypeEnum
        {
            get { return m_typeEnum; }
        }

        internal bool IsPlsqlValue
        {
            get { return m_bPlsqlValue; }
        }

        internal byte[] ID
        {
            get { return m_id; }
        }

        internal byte[] TypeID
        {
            get
            {
                // A failed request leaves the cache null, so the property returns null and retries
                // on the next access.
                if (m_typeID == null)
                {
                    JDWPCommand command = new JDWPCommand(JDWPCommandSet.Object_Reference, JDWPCommand.Object_Reference_ReferenceType);
                    command.DataWriter.WriteData(m_id);
                    JDWPReply reply;
                    if (m_virtualMachine.ExecuteCommand(command, out reply))
                    {
                        JDWPMessageReader reader = reply.DataReader;
                        if (reader.ReadData(out m_typeTag))
                        {
                            // The type id is read with the VM's reference-type id size, which
                            // comes from the VM properties.
                            reader.ReadData(out m_typeID, m_virtualMachine.VMProperties.RefTypIDSize);
                        }
                    }
                }
                return m_typeID;
            }
        }

        internal bool GetJDWPType(out JDWPType type)
        {
            bool ret = false;
            // A cached type id means a previous ReferenceType reply was already read, so the round
            // trip is skipped and the cached tag is reused.
            ret = m_typeID != null;
            type = null;
            if(!ret )
            {
                JDWPCommand command = new JDWPCommand(JDWPCommandSet.Object_Reference, JDWPCommand.Object_Reference_ReferenceType);
                command.DataWriter.WriteData(m_id);
                JDWPReply reply;
                if(m_virtualMachine.ExecuteCommand(command,out reply))
                {
                    JDWPMessageReader reader = reply.DataReader;
                    if(reader.ReadData(out m_typeTag))
                    {
                        // ret becomes true only when both the tag and the id bytes were read from
                        // the reply.
                        if(reader.ReadData(out m_typeID,m_virtualMachine.VMProperties.RefTypIDSize))
                        {
                            ret = true;
                        }
                    }
                }
            }
            if(ret)
            {
                // The VM maps the tag and id, together with this value's type enum, to a type
                // object; the result of that lookup becomes the method's result.
                ret = m_virtualMachine.GetTypeFromID(m_typeEnum, m_typeTag, m_typeID, out type);
            }
            return ret;
        }

        internal static bool CreateObjectValue(JDWPVirtualMachine virtualMachine, JDWPTag tag, byte[] id, JDWPTypeEnum typeEnum, out JDWPValue value)
        {
            value = null;
            // These three enums form the reference family, in which the wire tag alone picks the
            // wrapper; any other tag leaves value null, so the method returns false.
            if(typeEnum==JDWPTypeEnum.REFERENCE || typeEnum==JDWPTypeEnum.OPAQUETYPE || typeEnum==JDWPTypeEnum.REFCURSOR)
            {
                switch(tag)
                {
                    case JDWPTag.CLASS_OBJECT:
                        value = new JDWPRefClassValue(virtualMachine, id);
                        break;
                    case JDWPTag.OBJECT:
                        // Only the plain object wrapper receives the tag and type enum, which it
                        // later needs to resolve and classify its type; the other reference
                        // wrappers receive just the id.
                        value = new JDWPRefValue(virtualMachine, tag, typeEnum, id);
                        break;
                    case JDWPTag.STRING:
                        value = new JDWPRefStringValue(virtualMachine, id);
                        break;
                    case JDWPTag.ARRAY:
                        value = new JDWPRefArrayValue(virtualMachine, id);
                        break;
                }
            }
            else
            {
                // Outside the reference family the tag is ignored and the enum alone selects the
                // PL/SQL wrapper; an enum with no case here, UDT for example, yields false.
                switch (typeEnum)
                {
                    case JDWPTypeEnum.BINARY_DOUBLE:
                        value = new JDWPPlsqlBinaryDoubleValue(virtualMachine, id);
                        break;
                    case JDWPTypeEnum.NUMBER:
                        value = new JDWPPlsqlNumberValue(virtualMachine, id);
                        break;
                    case JDWPTypeEnum.PLSINTEGER:
                        value = new JDWPPlsqlPlsIntegerValue(virtualMachine, id);
                        break;
                    case JDWPTypeEnum.BINARY_FLOAT:
                        value = new JDWPPlsqlBinaryFloatValue(virtualMachine, id);
                        break;
                    case JDWPTypeEnum.BOOLEAN:
                        value = new JDWPPlsqlBooleanValue(virtualMachine, id);
                        break;
                    case JDWPTypeEnum.FLOAT:
                        value = new JDWPPlsqlFloatValue(virtualMachine, id);
                        break;
                    case JDWPTypeEnum.DATE:
                        value = new JDWPPlsqlDateValue(virtualMachine, id);
                        break;
                    case JDWPTypeEnum.CHAR:
                        value = new JDWPPlsqlCharValue(virtualMachine, id);
                        break;
                    case JDWPTypeEnum.NCHAR:
                        value = new JDWPPlsqlNCharValue(virtualMachine, id);
                        break;
                    case JDWPTypeEnum.VARCHAR2:
                        value = new JDWPPlsqlVarchar2Value(virtualMachine, id);
                        break;
                    case JDWPTypeEnum.NVARCHAR2:
                        value = new JDWPPlsqlNVarchar2Value(virtualMachine, id);
                        break;
                    case JDWPTypeEnum.MLSLABEL:
                        value = new JDWPPlsqlMLSLabelValue(virtualMachine, id);
                        break;
                    case JDWPTypeEnum.RAW:
                        value = new JDWPPlsqlRawValue(virtualMachine, id);
                        break;
                    case JDWPTypeEnum.ROWID:
                        value = new JDWPPlsqlRowidValue(virtualMachine, id);
                        break;
                    case JDWPTypeEnum.LONG:
                        value = new JDWPPlsqlLongValue(virtualMachine, id);
                        break;
                    case JDWPTypeEnum.LONGRAW:
                        value = new JDWPPlsqlLongRawValue(virtualMachine, id);
                        break;
                    case JDWPTypeEnum.UROWID:
                        value = new JDWPPlsqlURowidValue(virtualMachine, id);
                        break;
                    case JDWPTypeEnum.BLOB:
                        value = new JDWPPlsqlBlobValue(virtualMachine, id);
                        break;
                    case JDWPTypeEnum.CLOB:
                        value = new JDWPPlsqlClobValue(virtualMachine, id);
                        break;
                    case JDWPTypeEnum.NCLOB:
                        value = new JDWPPlsqlNClobValue(virtualMachine, id);
                        break;
                    case JDWPTypeEnum.BFILE:
                        value = new JDWPPlsqlBFileValue(virtualMachine, id);
                        break;
                    case JDWPTypeEnum.TIMESTAMP:
                        value = new JDWPPlsqlTimeStampValue(virtualMachine, id);
                        break;
                    case JDWPTypeEnum.TIMESTAMPTZ:
                        value = new JDWPPlsqlTimeStampTZValue(virtualMachine, id);
                        break;
                    case JDWPTypeEnum.TIMESTAMPLTZ:
                        value = new JDWPPlsqlTimeStampLTZValue(virtualMachine, id);
                        break;
                    case JDWPTypeEnum.INTERVALYM:
                        value = new JDWPPlsqlIntervalYMValue(virtualMachine, id);
                        break;
                    case JDWPTypeEnum.INTERVALDS:
                        value = new JDWPPlsqlIntervalDSValue(virtualMachine, id);
                        break;
                        
                }
            }
            // Success means only that a wrapper was created; the factory never contacts the VM, so
            // the wrapper's later calls can still fail.
            return value != null;
        }
    }
}
