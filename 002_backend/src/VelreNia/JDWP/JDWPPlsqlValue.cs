/*
 * Base for PL/SQL values that JDWP shows as objects, whose content sits in a string field named by
 * the type's ValueField. GetValue reads that field with ObjectReference.GetValues and then
 * dereferences the string. SetValue creates a string on the VM and writes its ID back with
 * ObjectReference.SetValues. Both need GetPlsqlType to resolve the object's type first. BLOB,
 * CLOB, NCLOB, BFILE and LONGRAW are shown wrapped in double quotes, and SetValue expects the
 * quotes on input for those types. Whether null may be written is read once from the type's
 * CanBeNullField and cached.
 */
using QuaveVel.Common;
using System;

namespace VelreNia.JDWP
{
    internal abstract class JDWPPlsqlValue: JDWPValue
    {
        /// <summary>
        /// Three states: null means not read yet, true or false is the cached answer.
        /// </summary>
        private bool? m_bCanbeNull;

        internal JDWPPlsqlValue(JDWPVirtualMachine virtualMachine, byte[] id, JDWPTypeEnum typeEnum)
            :base(virtualMachine,JDWPTag.OBJECT,id, typeEnum, true)
        {
        }

        /// <summary>
        /// Read lazily. InitCanBeNull always stores a value before returning, so .Value cannot
        /// throw here.
        /// </summary>
        internal bool CanBeNull
        {
            get
            {
                if (!m_bCanbeNull.HasValue)
                {
                    InitCanBeNull();
                }
                return m_bCanbeNull.Value;
            }
        }

        /// <summary>
        /// The request carries the object ID, a field count of 1 and the value field's ID. The
        /// reply is read back as count, tag and object ID. Any tag other than STRING makes the
        /// method return false. With a STRING tag, an ID rejected by IsValidID or an unreadable
        /// string yields "NULL" with success. A CLOB holding abc comes back as "abc" wrapped in
        /// quotes.
        /// </summary>
        internal override bool GetValue(out string strValue)
        {
            bool ret = false;
            strValue = string.Empty;
            JDWPPlsqlType plsType;
            if (GetPlsqlType(out plsType))
            {
                JDWPCommand pCommand = new JDWPCommand(JDWPCommandSet.Object_Reference, JDWPCommand.Object_Reference_GetValues);
                JDWPMessageWriter writer = pCommand.DataWriter;
                writer.WriteData(m_id);
                writer.WriteData(1);
                writer.WriteData(plsType.ValueField.ID);
                JDWPReply reply;
                if (m_virtualMachine.ExecuteCommand(pCommand, out reply))
                {
                    JDWPMessageReader reader = reply.DataReader;
                    int nValues;
                    JDWPTag tag;
                    byte[] arID;
                    // The reads follow the reply layout; the returned count is read but not
                    // checked.
                    if (reader.ReadData(out nValues) && reader.ReadData(out tag) &&
                        reader.ReadData(out arID, m_virtualMachine.VMProperties.ObjectIDSize) &&
                        tag == JDWPTag.STRING)
                    {
                        if (JDWPUtils.IsValidID(arID))
                        {
                            JDWPRefStringValue refStr = new JDWPRefStringValue(m_virtualMachine, arID);
                            if (refStr.GetValue(out strValue))
                            {
                                JDWPTypeEnum inType = plsType.TypeEnum;
                                if (inType == JDWPTypeEnum.BLOB || inType == JDWPTypeEnum.CLOB || inType == JDWPTypeEnum.NCLOB ||
                                    inType == JDWPTypeEnum.BFILE || inType == JDWPTypeEnum.LONGRAW)
                                {
                                    strValue = string.Format("\"{0}\"", strValue);
                                }
                                ret = true;
                            }
                        }
                        if (!ret)
                        {
                            strValue = "NULL";
                            ret = true;
                        }
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Succeeds only when GetJDWPType resolves a type whose IsPlsqlType is true. The cast
        /// relies on that flag meaning the type is a JDWPPlsqlType.
        /// </summary>
        internal bool GetPlsqlType(out JDWPPlsqlType plsType)
        {
            bool ret = false;
            plsType = null;
            JDWPType type;
            if (GetJDWPType(out type))
            {
                if (type.IsPlsqlType)
                {
                    plsType = (JDWPPlsqlType)type;
                    ret = true;
                }
            }
            return ret;
        }

        /// <summary>
        /// A null input is written only when CanBeNull is true; otherwise nothing is sent and false
        /// is returned. Non-null text goes through CreateStringRefValue, and if that fails nothing
        /// is written either.
        /// </summary>
        internal override bool SetValue(string strValue)
        {
            bool ret = false;
            JDWPRefStringValue refStrValue = null;
            JDWPPlsqlType plsType;
            if (GetPlsqlType(out plsType))
            {
                if (strValue == null)
                {
                    if (CanBeNull)
                    {
                        // For null, an ID buffer of ObjectIDSize bytes is allocated and written
                        // as-is in place of a created string.
                        byte[] refID = new byte[m_virtualMachine.VMProperties.ObjectIDSize];
                        refStrValue = new JDWPRefStringValue(m_virtualMachine, refID);
                    }
                }
                else
                {
                    CreateStringRefValue(plsType, strValue, out refStrValue);
                }
            }
            // refStrValue is only set after GetPlsqlType succeeded, so plsType is non-null below.
            if(refStrValue!=null)
            {
                JDWPCommand pCommand = new JDWPCommand(JDWPCommandSet.Object_Reference, JDWPCommand.Object_Reference_SetValues);
                JDWPMessageWriter writer = pCommand.DataWriter;
                writer.WriteData(m_id);
                writer.WriteData(1);
                writer.WriteData(plsType.ValueField.ID);
                writer.WriteData(refStrValue.ID);
                if(m_virtualMachine.ExecuteCommand(pCommand))
                {
                    ret = true;
                }
            }
            return ret;
        }


        /// <summary>
        /// Returns true only when the flag was already cached before this call, not the value read.
        /// CanBeNull ignores this result.
        /// </summary>
        internal bool InitCanBeNull()
        {
            bool ret = m_bCanbeNull.HasValue;
            if(!ret)
            {
                // Stored as false first, so a failed lookup still leaves a cached answer and is
                // not retried.
                m_bCanbeNull = false;
                JDWPPlsqlType plsType;
                if (GetPlsqlType(out plsType))
                {
                    JDWPCommand rCommand = new JDWPCommand(JDWPCommandSet.Object_Reference, JDWPCommand.Object_Reference_GetValues);
                    JDWPMessageWriter writer = rCommand.DataWriter;
                    writer.WriteData(m_id);
                    writer.WriteData(1);
                    writer.WriteData(plsType.CanBeNullField.ID);
                    JDWPReply reply;
                    if (m_virtualMachine.ExecuteCommand(rCommand, out reply))
                    {
                        JDWPMessageReader reader = reply.DataReader;
                        int nValues;
                        JDWPTag tag;
                        byte btBool;
                        if (reader.ReadData(out nValues) && reader.ReadData(out tag) &&
                            reader.ReadData(out btBool) &&
                            tag == JDWPTag.BOOLEAN)
                        {
                            // Any nonzero byte counts as true.
                            m_bCanbeNull = btBool != 0;
                        }
                    }
                }
            }
            return ret;
        }


        /// <summary>
        /// For the quoted types the text must start and end with a quote and be at least 3
        /// characters long. The quotes are stripped, so "ab" in quotes becomes ab. A bare pair of
        /// quotes (length 2) is rejected. Other types pass the text unchanged to CreateStringValue.
        /// </summary>
        private bool CreateStringRefValue(JDWPPlsqlType plsType, string strValue, out JDWPRefStringValue strRef)
        {
            bool ret = false;
            strRef = null;
            JDWPTypeEnum inType = plsType.TypeEnum;
            if (inType == JDWPTypeEnum.BLOB || inType == JDWPTypeEnum.CLOB || inType == JDWPTypeEnum.NCLOB ||
                inType == JDWPTypeEnum.BFILE || inType == JDWPTypeEnum.LONGRAW)
            {
                if (strValue.StartsWith("\"") && strValue.EndsWith("\"") && strValue.Length >= 3)
                {
                    string strVal = strValue.Substring(1, strValue.Length - 2);
                    ret = m_virtualMachine.CreateStringValue(strVal, out strRef);
                }
            }
            else
            {
                ret = m_virtualMachine.CreateStringValue(strValue, out strRef);
            }
            return ret;
        }

        /// <summary>
        /// Delegates to the PL/SQL type's own name. Returns false with an empty name when the type
        /// can't be resolved.
        /// </summary>
        internal override bool GetTypeName(out string strTypeName)
        {
            bool ret = false;
            strTypeName = string.Empty;
            JDWPPlsqlType plsType;
            if (GetPlsqlType(out plsType))
            {
                if (plsType.GetTypeName(out strTypeName))
                {
                    ret = true;
                }
            }
            return ret;
        }
    }
}
