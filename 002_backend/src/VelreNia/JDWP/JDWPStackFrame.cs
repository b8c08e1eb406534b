using System;
using System.Collections.Generic;


namespace VelreNia.JDWP
{
    /// <summary>
    /// A frame of a thread, identified by the thread ID and frame ID pair. Every StackFrame command
    /// below sends both, thread first.
    /// </summary>
    internal class JDWPStackFrame
    {
        private JDWPVirtualMachine m_virtualMachine;
        private Byte[] m_frameID;
        private Byte[] m_threadID;
        private JDWPLocation m_codeLocation;
        private JDWPTag m_thisTag;
        private Byte[] m_thisID;

        internal JDWPVirtualMachine VirtualMachine
        {
            get
            {
                return m_virtualMachine;
            }
        }
        internal Byte[] ID
        {
            get
            {
                return m_frameID;
            }
        }
        internal JDWPTag ThisTag
        {
            get
            {
                
                // Reading ThisID sends the ThisObject request on first use, and that request also
                // fills m_thisTag. Without this read the tag would keep its default value.
                var newThisID = ThisID;

                return m_thisTag;
            }
        }
        /// <summary>
        /// Gets the this ID.
        /// </summary>
        internal Byte[] ThisID
        {
            get
            {
                // Fetched once and cached. A failed request leaves the ID null, so the next access
                // sends the request again.
                if (m_thisID == null)
                {
                    JDWPCommand command = new JDWPCommand((Int32)JDWPCommandSet.StackFrame,
                        (Int32)JDWPCommandSetStackFrame.ThisObject);
                    JDWPMessageWriter writer = command.DataWriter;

                    writer.WriteData(m_threadID);
                    writer.WriteData(m_frameID);

                    JDWPReply reply;
                    if (m_virtualMachine.ExecuteCommand(command, out reply))
                    {
                        JDWPMessageReader reader = reply.DataReader;

                        if (reader.ReadData(out m_thisTag))
                        {
                            // The object ID width comes from the sizes the VM reports, not from a
                            // fixed constant.
                            reader.ReadData(out m_thisID, m_virtualMachine.VMProperties.ObjectIDSize);
                        }
                    }
                }
                return m_thisID;
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="virtualMachine">JDWP virtual machine instance</param>
        /// <param name="frameID">Frame id</param>
        /// <param name="threadID">Thread id</param>
        /// <param name="codeLocation">Frame code location</param>
        internal JDWPStackFrame(JDWPVirtualMachine virtualMachine, Byte[] frameID, Byte[] threadID, JDWPLocation codeLocation)
        {
            m_virtualMachine = virtualMachine;
            m_frameID = frameID;
            m_threadID = threadID;
            m_codeLocation = codeLocation;
        }

        internal JDWPLocation Location
        {
            get
            {
                return m_codeLocation;
            }
        }

        /// <summary>
        /// Get the frame string
        /// </summary>
        /// <param name="strFrame">Type name of the frame's method</param>
        /// <returns>True on success, false otherwise</returns>
        internal Boolean GetFrameString(out String strFrame)
        {
            Boolean bRetVal = false;
            strFrame = String.Empty;

            JDWPMethod method;
            JDWPRefType refType;
            // The result is the name of the method's declaring type, not the method name. Each
            // step runs only if the previous one succeeded.
            if (m_codeLocation.GetMethod(out method) && method.GetDeclaringType(out refType) &&
                JDWPUtils.GetTypeNameFromSignature(refType.Signature, out strFrame))
            {
                bRetVal = true;
            }
            return bRetVal;
        }

        /// <summary>
        /// Get the visible variable by name
        /// </summary>
        /// <param name="varName">Variable name</param>
        /// <param name="variable">JDWPLocalVariable instance</param>
        /// <returns>True on success, false otherwise</returns>
        internal Boolean VisibleVariableByName(String varName, out JDWPLocalVariable variable)
        {
            Boolean bRetVal = false;
            variable = null;

            JDWPMethod method;

            // Scope is checked against this frame's current code index.
            if (m_codeLocation.GetMethod(out method) && method.FindVisibleVariableByNameByCodeIndex(varName, m_codeLocation.CodeIndex, out variable))
            {
                bRetVal = true;
            }

            return bRetVal;
        }

        /// <summary>
        /// Get the value of a variable using the given frame
        /// </summary>
        /// <param name="variable">Variable instance</param>
        /// <param name="value">Returned JDWPValue instance</param>
        /// <returns>True on success, false otherwise</returns>
        internal Boolean GetValueOfVariable(JDWPLocalVariable variable, out JDWPValue value)
        {
            Boolean bRetVal = false;
            value = null;

            List<JDWPLocalVariable> newVars = new List<JDWPLocalVariable>();
            newVars.Add(variable);
            List<JDWPValue> newValues;
            // Reuses the batch request with a one-element list. The count check guards against an
            // empty result list.
            if (GetValues(newVars, out newValues) && newValues.Count > 0)
            {
                value = newValues[0];
                bRetVal = true;
            }

            return bRetVal;
        }

        /// <summary>
        /// Get the values of a list of variables using the given frame
        /// </summary>
        /// <param name="lstVariables">List of variables</param>
        /// <param name="lstValues">List of values</param>
        /// <returns>True on success, false otherwise</returns>
        internal Boolean GetValues(List<JDWPLocalVariable> lstVariables, out List<JDWPValue> lstValues)
        {
            Boolean bRetVal = false;
            lstValues = null;
            JDWPCommand command = new JDWPCommand((Int32)JDWPCommandSet.StackFrame,
                (Int32)JDWPCommandSetStackFrame.GetValues);
            JDWPMessageWriter writer = command.DataWriter;
            writer.WriteData(m_threadID);
            writer.WriteData(m_frameID);
            // number of slots
            writer.WriteData(lstVariables.Count);
            foreach (JDWPLocalVariable localVariable in lstVariables)
            {
                writer.WriteData(localVariable.Slot);
                // Every slot is requested with the OBJECT tag, so each returned value is read
                // below as a tag plus an object ID.
                writer.WriteData((Byte)JDWPTag.OBJECT);
            }

            JDWPReply reply;
            if (m_virtualMachine.ExecuteCommand(command, out reply))
            {
                JDWPMessageReader newReader = reply.DataReader;
                Int32 numValues;
                // The reply must hold exactly one value per requested variable. Otherwise
                // lstValues stays null and false is returned.
                if (newReader.ReadData(out numValues) && numValues == lstVariables.Count)
                {
                    lstValues = new List<JDWPValue>();
                    JDWPType varType;
                    JDWPValue value;
                    JDWPTag tag;
                    Byte[] valueID;
                    Boolean bNoError = true;
                    // Values come back in request order, so index i pairs lstVariables[i] with the
                    // i-th value.
                    for (Int32 i = 0; i < numValues; i++)
                    {
                        if (!lstVariables[i].GetJDWPType(out varType) || !newReader.ReadData(out tag) ||
                            !newReader.ReadData(out valueID, m_virtualMachine.VMProperties.ObjectIDSize) ||
                            !JDWPValue.CreateObjectValue(m_virtualMachine, tag, valueID, varType.TypeEnum, out value))
                        {
                            // All-or-nothing: on the first failed value the list is emptied and
                            // false is returned, leaving an empty, non-null list.
                            bNoError = false;
                            lstValues.Clear();
                            break;
                        }
                        lstValues.Add(value);
                    }
                    bRetVal = bNoError;
                }
            }
            return bRetVal;
        }

        /// <summary>
        /// Get the signature of the frame's declaring type
        /// </summary>
        /// <param name="strSignature">Signature</param>
        /// <returns>True on success, false otherwise</returns>
        internal Boolean GetFrameSignature(out String strSignature)
        {
            Boolean bRetVal = false;
            strSignature = String.Empty;

            JDWPRefType refType;
            if (m_codeLocation.GetDeclaringType(out refType))
            {
                strSignature = refType.Signature;
                bRetVal = true;
            }
            return bRetVal;
        }

        /// <summary>
        /// Pops the frame.
        /// </summary>
        /// <returns>True on success, false otherwise</returns>
        internal Boolean PopFrame()
        {
            JDWPCommand command = new JDWPCommand((Int32)JDWPCommandSet.StackFrame,
              (Int32)JDWPCommandSetStackFrame.PopFrame);
            JDWPMessageWriter writer = command.DataWriter;

            writer.WriteData(m_threadID);
            writer.WriteData(m_frameID);

            // Only the command's success is returned. Cached frames of this thread are not updated
            // here.
            return m_virtualMachine.ExecuteCommand(command);
        }
    }
}
