using System;
using System.Collections.Generic;

namespace VelreNia.JDWP
{
    /// <summary>
    /// The base for debuggee types. It holds the ID, signature and status, and loads the field list
    /// during Initialize.
    /// </summary>
    internal abstract class JDWPType
    {
        protected JDWPVirtualMachine m_virtualMachine;
        protected JDWPTypeTag m_typeTag;
        protected byte[] m_id;
        protected string m_signature;
        protected JDWPClassStatus m_status;
        protected JDWPTypeEnum m_typeEnum;
        protected bool m_bPlsqlType;

        protected List<JDWPField> m_lstFields;

        /// <summary>
        /// Set only by a successful Initialize. Several Init helpers skip their request once it is
        /// true.
        /// </summary>
        protected bool m_bInitialized;

        internal bool IsPlsqlType => m_bPlsqlType;
        internal JDWPTypeEnum TypeEnum => m_typeEnum;
        internal JDWPTypeTag TypeTag => m_typeTag;
        internal byte[] ID => m_id;
        internal string Signature => m_signature;
        internal JDWPClassStatus Status => m_status;

        protected JDWPType(
            JDWPVirtualMachine virtualMachine,
            JDWPTypeTag typeTag,
            byte[] id,
            string signature,
            JDWPClassStatus status,
            JDWPTypeEnum typeEnum,
            bool bPlsqlType
            )
        {
            m_virtualMachine = virtualMachine;
            m_typeTag = typeTag;
            m_id = id;
            m_signature = signature;
            m_status = status;
            m_typeEnum = typeEnum;
            m_bPlsqlType = bPlsqlType;
            m_bInitialized = false;
        }

        protected virtual bool InitializeType()
        {
            return InitFields();
        }

        /// <summary>
        /// Repeat calls do nothing after a success. A failure leaves the flag false, so the next
        /// call runs InitializeType again.
        /// </summary>
        internal bool Initialize()
        {
            if (m_bInitialized == false)
            {
                m_bInitialized = InitializeType();
            }
            return m_bInitialized;
        }

        internal bool GetTypeName(out string typeName)
        {
            return JDWPUtils.GetTypeNameFromSignature(m_signature, out typeName);
        }

        private bool InitFields()
        {
            bool bRet = false;

            JDWPCommand command = new JDWPCommand(
                JDWPCmdSetEnum.REFERENCE_TYPE,
                (byte)JDWPCmdRefTypeEnum.FIELDS);

            JDWPMessageWriter writer = command.DataWriter;
            writer.WriteData(m_id);

            JDWPReply reply;
            if (m_virtualMachine.ExecuteCommand(command, out reply))
            {
                JDWPMessageReader reader = reply.DataReader;

                int nFieldCount;
                if (reader.ReadData(out nFieldCount))
                {
                    byte[] fieldID;
                    string strName, strSignature;
                    int nModBits;

                    bool bReadSucceeded = true;
                    // A new list replaces any earlier one. On a failed read it is cleared, so no
                    // partial field list survives.
                    m_lstFields = new List<JDWPField>();
                    for (int i = 0; i < nFieldCount; i++)
                    {
                        // Field IDs are read with the VM's field ID size, followed by the name,
                        // signature and modifier bits in that order.
                        if (!reader.ReadData(out fieldID, m_virtualMachine.VMProperties.FieldIDSize) ||
                            !reader.ReadData(out strName) ||
                            !reader.ReadData(out strSignature) ||
                            !reader.ReadData(out nModBits)
                            )
                        {
                            bReadSucceeded = false;
                            m_lstFields.Clear();
                            break;
                        }

                        JDWPField field = new JDWPField(
                            m_virtualMachine,
                            m_typeTag,
                            m_id,
                            fieldID,
                            strName,
                            strSignature,
                            nModBits);

                        m_lstFields.Add(field);
                    }
                    bRet = bReadSucceeded;
                }
            }
            return bRet;
        }

        internal bool GetFields(out List<JDWPField> lstFields)
        {
            bool bRet = false;
            lstFields = null;
            if (Initialize())
            {
                // This hands out the cached list itself, not a copy.
                lstFields = m_lstFields;
                bRet = true;
            }
            return bRet;
        }

        internal bool GetFieldFromID(byte[] fieldID, out JDWPField field)
        {
            bool bRet = false;
            field = null;
            if (Initialize())
            {
                foreach (JDWPField currentField in m_lstFields)
                {
                    if (JDWPUtils.IsSameID(currentField.ID, fieldID))
                    {
                        field = currentField;
                        bRet = true;
                        break;
                    }
                }
            }
            return bRet;
        }

        internal bool GetFieldFromName(string fieldName, out JDWPField field)
        {
            bool bRet = false;
            field = null;
            if (Initialize())
            {
                foreach (JDWPField currentField in m_lstFields)
                {
                    // Field names match without regard to case, and the first match wins.
                    if (currentField.Name.Equals(fieldName, StringComparison.OrdinalIgnoreCase))
                    {
                        field = currentField;
                        bRet = true;
                        break;
                    }
                }
            }
            return bRet;
        }

        /// <summary>
        /// This does not call Initialize, so the fields must belong to this type. An empty list
        /// sends a count of zero and returns an empty result.
        /// </summary>
        internal bool GetValues(List<JDWPField> lstFields, out List<JDWPValue> lstValues)
        {
            bool bRet = false;
            lstValues = null;
            JDWPCommand command = new JDWPCommand(JDWPCmdSetEnum.REFERENCE_TYPE, (byte)JDWPCmdRefTypeEnum.GET_VALUES);

            JDWPMessageWriter writer = command.DataWriter;
            writer.WriteData(m_id);
            writer.WriteData(lstFields.Count);
            foreach (JDWPField field in lstFields)
            {
                writer.WriteData(field.ID);
            }

            JDWPReply reply;
            if (m_virtualMachine.ExecuteCommand(command, out reply))
            {
                JDWPMessageReader reader = reply.DataReader;
                int nIDSize;
                // The reply must hold exactly one value per requested field; otherwise no values
                // are returned.
                if (reader.ReadData(out nIDSize) && nIDSize == lstFields.Count)
                {
                    lstValues = new List<JDWPValue>();
                    JDWPType jdwptype;
                    JDWPValue jdwpvalue;
                    JDWPTag tag;
                    byte[] valueID;

                    bool bReadSucceeded = true;

                    for (int i = 0; i < nIDSize; i++)
                    {
                        // Each value is a tag plus an object ID, built with the requesting field's
                        // type enum. Any failure clears the results and returns false.
                        if (!lstFields[i].GetJDWPType(out jdwptype) ||
                            !reader.ReadData(out tag) ||
                            !reader.ReadData(out valueID, m_virtualMachine.VMProperties.ObjectIDSize) ||
                            !JDWPValue.CreateObjectValue(m_virtualMachine, tag, valueID, jdwptype.TypeEnum, out jdwpvalue))
                        {
                            bReadSucceeded = false;
                            lstValues.Clear();
                            break;
                        }

                        lstValues.Add(jdwpvalue);
                    }
                    bRet = bReadSucceeded;
                }
            }
            return bRet;
        }

        internal bool GetValueOfField(JDWPField field, out JDWPValue value)
        {
            bool bRet = false;

            value = null;

            List<JDWPField> lstField = new List<JDWPField>();
            lstField.Add(field);

            List<JDWPValue> lstValues;

            // A single-field wrapper over GetValues. The value stays null on failure.
            if (GetValues(lstField, out lstValues) && lstValues.Count > 0)
            {
                value = lstValues[0];
                bRet = true;
            }

            return bRet;
        }
    }
}
