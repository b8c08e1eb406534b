/*
 * VARCHAR2 value whose type name carries its declared maximum length. A base name N with a length
 * of 20 becomes N(20). The length is read from the type's MaxLengthField through
 * ObjectReference.GetValues, and it is cached after the first successful read.
 */
using QuaveVel.Common;
using VelreNia.JDWP;

namespace VelreNia.JDWP
{
    internal class JDWPPlsqlVarchar2Value:JDWPPlsqlValue
    {
        /// <summary>
        /// Null until a read succeeds. A failed read leaves it null, so the next call asks the VM
        /// again.
        /// </summary>
        private int? m_nMaxLength;
        internal JDWPPlsqlVarchar2Value(JDWPVirtualMachine virtualMachine, byte[] id)
            :base(virtualMachine, id, JDWPTypeEnum.VARCHAR2)
        {
        }


        /// <summary>
        /// Still returns true when the base name resolves but the length can't be read or is not
        /// above zero. In that case the name stays without a suffix.
        /// </summary>
        internal override bool GetTypeName(out string strTypeName)
        {
            bool ret = false;
            strTypeName = string.Empty;
            if(base.GetTypeName(out strTypeName))
            {
                if (InitMaxLengthField())
                {
                    if (m_nMaxLength > 0)
                    {
                        strTypeName = string.Format("{0}({1})", strTypeName, m_nMaxLength);
                    }
                }
                ret = true;
            }
            return ret;
        }

        /// <summary>
        /// Returns true when the length was cached or has just been read. Returns false when the
        /// type is not a JDWPPlsqlVarchar2Type, has no MaxLengthField, the command fails, or the
        /// reply tag is not INT.
        /// </summary>
        internal bool InitMaxLengthField()
        {
            bool ret = m_nMaxLength.HasValue;
            JDWPType type;
            if (!ret && GetJDWPType(out type))
            {
                JDWPPlsqlVarchar2Type varchar2Type;
                if ((varchar2Type = type as JDWPPlsqlVarchar2Type) != null)
                {
                    JDWPField field;
                    if ((field = varchar2Type.MaxLengthField) != null)
                    {
                        JDWPCommand pCommand = new JDWPCommand(JDWPCommandSet.Object_Reference, JDWPCommand.Object_Reference_GetValues);
                        JDWPMessageWriter writer = pCommand.DataWriter;
                        writer.WriteData(m_id);
                        writer.WriteData(1);
                        writer.WriteData(field.ID);
                        JDWPReply reply;
                        if (m_virtualMachine.ExecuteCommand(pCommand, out reply))
                        {
                            JDWPMessageReader reader = reply.DataReader;
                            int nValues;
                            JDWPTag tag;
                            int value;
                            if (reader.ReadData(out nValues) && reader.ReadData(out tag) &&
                                reader.ReadData(out value) &&
                                tag == JDWPTag.INT)
                            {
                                m_nMaxLength = value;
                                ret = true;
                            }
                        }
                    }
                }
            }
            return ret;
        }
    }
}
