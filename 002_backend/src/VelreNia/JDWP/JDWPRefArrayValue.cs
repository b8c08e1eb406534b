/*
 * Wraps a JDWP array object. Its length comes from ArrayReference.Length, and its elements come
 * from ArrayReference.GetValues, fetched either in one request or one element per request. Each
 * element is turned into a JDWPValue through CreateObjectValue. An element whose reference type
 * reports a type enum other than REFERENCE is rebuilt with that enum.
 */
using QuaveVel.Common;
using System.Collections.Generic;

namespace VelreNia.JDWP
{
    internal class JDWPRefArrayValue:JDWPRefValue
    {
        internal JDWPRefArrayValue(JDWPVirtualMachine virtualMachine, byte[] objectID)
            :base(virtualMachine,JDWPTag.ARRAY,JDWPTypeEnum.REFERENCE,objectID)
        {
        }

        /// <summary>
        /// Returns false with length 0 when the command or the read fails.
        /// </summary>
        internal bool GetLegth(out int length)
        {
            bool ret = false;
            length = 0;
            JDWPCommand command = new JDWPCommand(JDWPCommandSet.Array_Reference, JDWPCommand.Array_Reference_Length);
            command.DataWriter.WriteData(m_id);
            JDWPReply reply;
            if (m_virtualMachine.ExecuteCommand(command, out reply))
            {
                if (reply.DataReader.ReadData(out length))
                {
                    ret = true;
                }
            }
            return ret;
        }

        /// <summary>
        /// In one-at-a-time mode a length of 3 sends the requests (0,1), (1,1) and (2,1). The first
        /// failure stops the loop and returns false, but the list keeps the elements already read.
        /// An empty array leaves the list null yet returns true in this mode; bulk mode instead
        /// delegates to a single request over the whole length.
        /// </summary>
        internal bool GetValues(bool bFetchOneAtaTime, out List<JDWPValue> lstValues)
        {
            lstValues = null;
            bool ret = false;
            int length;
            if (GetLegth(out length))
            {
                if (bFetchOneAtaTime)
                {
                    bool bSuccess = true;
                    for (int i = 0; i < length; i++)
                    {
                        List < JDWPValue > tempValues;
                        if (!GetValues(i, 1, out tempValues))
                        {
                            bSuccess = false;
                            break;
                        }
                        // The list is created on the first successful fetch, so it stays null if
                        // the loop never runs.
                        if (lstValues == null)
                        {
                            lstValues = new List<JDWPValue>();
                        }
                        if (lstValues != null && tempValues != null && tempValues.Count > 0)
                        {
                            lstValues?.AddRange(tempValues);
                        }
                    }
                    ret = bSuccess;
                }
                else
                {
                    ret = GetValues(0, length, out lstValues);
                }
            }
            return ret;
        }

        /// <summary>
        /// The request carries the array ID, the first index and the element count. The reply
        /// starts with a type byte, which is ignored, and a count. Each element is then read as a
        /// tag plus an ObjectIDSize ID, which fits arrays of object references. On any bad element
        /// the list is cleared but kept non-null, and false is returned.
        /// </summary>
        internal bool GetValues(int index, int length, out List<JDWPValue> lstValues)
        {
            bool ret = false;
            lstValues = null;
            JDWPCommand command = new JDWPCommand(JDWPCommandSet.Array_Reference, JDWPCommand.Array_Reference_GetValues);
            JDWPMessageWriter writer = command.DataWriter;
            writer.WriteData(m_id);
            writer.WriteData(index);
            writer.WriteData(length);
            JDWPReply reply;
            if (m_virtualMachine.ExecuteCommand(command, out reply))
            {
                JDWPMessageReader reader = reply.DataReader;
                byte type;
                int nLength;
                if (reader.ReadData(out type) && reader.ReadData(out nLength))
                {
                    lstValues = new List<JDWPValue>();
                    bool bSuccess = true;
                    for (int i = 0; i < nLength; i++)
                    {
                        JDWPValue value;
                        JDWPTag tag;
                        byte[] xid;
                        if (!reader.ReadData(out tag) || !reader.ReadData(out xid, m_virtualMachine.VMProperties.ObjectIDSize) ||
                            !JDWPValue.CreateObjectValue(m_virtualMachine, tag, xid, JDWPTypeEnum.REFERENCE, out value))
                        {
                            bSuccess = false;
                            lstValues.Clear();
                            break;
                        }
                        // an element of a PL/SQL type (L$Oracle/Builtin/<TYPE>;) is a value of that type, as a field of a record is
                        if (value is JDWPRefValue element && element.GetReferenceType(out JDWPRefType elementType) && elementType.TypeEnum != JDWPTypeEnum.REFERENCE)
                        {
                            // Replaces the generic reference value with one built for the
                            // element's own type enum. The result of this call is not checked.
                            JDWPValue.CreateObjectValue(m_virtualMachine, tag, xid, elementType.TypeEnum, out value);
                        }
                        lstValues.Add(value);
                    }
                    ret = bSuccess;
                }
            }
            return ret;
        }
    }
}
