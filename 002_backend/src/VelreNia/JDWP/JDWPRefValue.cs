/*
 * Turns a debuggee object reference into display text for a debugger view, and reads the object's
 * fields over JDWP. GetReferenceType resolves the object's runtime type through the base class's
 * lazily cached type lookup and keeps it only when it is not a PL/SQL type. GetValue and
 * GetTypeName build their output from that resolved type. For collection-like UDTs, GetValue reads
 * the "_values" field through GetValueOfField, which wraps the batched GetValues request.
 * GetValues sends a single ObjectReference.GetValues command and turns each returned value into a
 * wrapper through JDWPValue.CreateObjectValue.
 */
using QuaveVel.Common;
using System;
using System.Collections.Generic;
using System.Text;

namespace VelreNia.JDWP
{
    internal class JDWPRefValue: JDWPValue
    {
        /// <summary>
        /// Reference values always pass false as the PL/SQL flag to the base class; the tag and
        /// type enum are kept so the runtime type can be resolved later.
        /// </summary>
        internal JDWPRefValue(JDWPVirtualMachine virtualMachine, JDWPTag tag, JDWPTypeEnum typeEnum, byte[] id)
            :base(virtualMachine, tag,id,typeEnum, false)
        {
        }

        /// <summary>
        /// Succeeds only when the runtime type resolves and is not a PL/SQL type; otherwise refType
        /// stays null and the result is false, so every caller below fails in the same way.
        /// </summary>
        internal bool GetReferenceType(out JDWPRefType refType)
        {
            bool ret = false;
            refType = null;
            JDWPType type;
            if (GetJDWPType(out type))
            {
                if (!type.IsPlsqlType)
                {
                    refType = (JDWPRefType)type;
                    ret = true;
                }
            }
            return ret;
        }

        internal override bool GetValue(out string strValue)
        {
            bool ret = false;
            strValue = string.Empty;
            JDWPRefType refType;
            if(GetReferenceType(out refType))
            {
                // Opaque types and ref cursors show a localized unsupported-type message instead
                // of their contents, and this still counts as success.
                if(refType.TypeEnum==JDWPTypeEnum.OPAQUETYPE ||refType.TypeEnum==JDWPTypeEnum.REFCURSOR)
                {
                    strValue = QuaveVelResourceManager.GetString(QuaveVelStringIds.PlsqlDbgUnsupportedType);
                    ret = true;
                }
                else if (refType.TypeEnum == JDWPTypeEnum.UDT)
                {
                    UDT_TYPE udtType;
                    // Any UDT kind not matched by the branches below, or a failed classification,
                    // leaves ret false.
                    if (JDWPUtils.FindUDTType(refType, out udtType))
                    {
                        if (udtType == UDT_TYPE.UDTOBJECT || udtType == UDT_TYPE.ANYDATA)
                        {
                            string strTypeName;
                            if (GetTypeName(out strTypeName))
                            {
                                // Doubled braces are literal in string.Format, so a type name X is
                                // displayed as {X}.
                                strValue = string.Format("{{{0}}}", strTypeName);
                                ret = true;
                            }
                        }
                        else if (udtType == UDT_TYPE.VARRAY || udtType == UDT_TYPE.NESTEDTABLE || udtType == UDT_TYPE.ASSOCARRAYINDEXBY)
                        {
                            JDWPField fldValue;
                            JDWPType valueType;
                            JDWPValue value;
                            // A collection's elements sit in a field named "_values". The checks
                            // short-circuit in order, so the field value is fetched only after its
                            // type is confirmed to be an array.
                            if(refType.GetFieldFromName("_values",out fldValue) && fldValue.GetJDWPType(out valueType) && 
                                valueType.TypeTag==JDWPTypeTag.ARRAY && GetValueOfField(fldValue, out value))
                            {
                                JDWPRefArrayValue arrValue = value as JDWPRefArrayValue;
                                // With a length of 3, for example, the text becomes "{<localized
                                // length label> = 3}".
                                if (arrValue != null && arrValue.GetLegth(out int length))
                                {
                                    strValue = string.Format("{{{0} = {1}}}", QuaveVelResourceManager.GetString(QuaveVelStringIds.MsgLength), length);
                                }
                                else
                                {
                                    // When the fetched value is not an array wrapper or its length
                                    // cannot be read, the text is NULL and the call still returns
                                    // true.
                                    strValue = "NULL";
                                }
                                ret = true;
                            }
                        }
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Editing reference values is not supported, so this method returns false for any input.
        /// </summary>
        internal override bool SetValue(string strValue)
        {
            return false;
        }

        /// <summary>
        /// Uses the resolved reference type's name; on failure strTypeName stays empty and the
        /// result is false.
        /// </summary>
        internal override bool GetTypeName(out string strTypeName)
        {
            bool ret = false;
            strTypeName = string.Empty;
            JDWPRefType refType;
            if (GetReferenceType(out refType))
            {
                if (refType.GetTypeName(out strTypeName))
                {
                    ret = true;
                }
            }
            return ret;
        }

        /// <summary>
        /// Get the values of fields in this object
        /// </summary>
        /// <param name="lstFields">The fields</param>
        /// <param name="lstValues">The values output for the fields</param>
        internal bool GetValues(List<JDWPField> lstFields, out List<JDWPValue> lstValues)
        {
            bool ret = false;
            lstValues = null;
            // The request body is written in protocol order: the object id, then the field count,
            // then each field id.
            JDWPCommand command = new JDWPCommand(JDWPCommandSet.Object_Reference, JDWPCommand.Object_Reference_GetValues);
            JDWPMessageWriter writer = command.DataWriter;
            writer.WriteData(m_id);
            writer.WriteData(lstFields.Count);
            JDWPReply reply;
            foreach(JDWPField field in lstFields)
            {
                writer.WriteData(field.ID);
            }
            if(m_virtualMachine.ExecuteCommand(command, out reply))
            {
                JDWPMessageReader reader = reply.DataReader;
                int nFields;
                // The reply must report exactly as many values as fields were requested; on a
                // mismatch lstValues stays null and the result is false.
                if (reader.ReadData(out nFields) && nFields == lstFields.Count)
                {
                    lstValues = new List<JDWPValue>();
                    bool bSuccess = true;
                    for(int i=0; i<nFields;i++)
                    {
                        JDWPType fieldType;
                        JDWPTag tag;
                        byte[] valueID;
                        JDWPValue value;
                        // Each value is read as a tag followed by an id of ObjectIDSize bytes; the
                        // field's declared type enum then picks the wrapper class.
                        if(!lstFields[i].GetJDWPType(out fieldType) || !reader.ReadData(out tag) || !reader.ReadData(out valueID, m_virtualMachine.VMProperties.ObjectIDSize) ||
                            !JDWPValue.CreateObjectValue(m_virtualMachine, tag, valueID, fieldType.TypeEnum, out value))
                        {
                            bSuccess = false;
                            // On any failure the list is emptied, so the caller gets false with an
                            // empty list and no partial results.
                            lstValues.Clear();
                            break;
                        }
                        lstValues.Add(value);
                    }
                    ret = bSuccess;
                }
            }
            return ret;
        }

        /// <summary>
        /// Get the value of specific field.
        /// </summary>
        /// <param name="field">The field</param>
        /// <param name="value">The value output.</param>
        internal bool GetValueOfField(JDWPField field, out JDWPValue value)
        {
            bool ret = false;
            value = null;
            // A one-element batch lets the single-field lookup reuse the GetValues request and
            // reply parsing.
            List<JDWPField> lstFields = new List<JDWPField>() { field };
            List<JDWPValue> lstValues;
            if(GetValues(lstFields, out lstValues))
            {
                // If the batch came back empty, value stays null and the result is false.
                if (lstValues.Count > 0)
                {
                    value = lstValues[0];
                    ret = true;
                }
            }
            return ret;
        }
    }
}
