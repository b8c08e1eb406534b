using System.Collections.Generic;
using System;

namespace VelreNia.JDWP
{
    /// <summary>
    /// JDWPMethod
    /// </summary>
    internal class JDWPMethod : JDWPTypeComponent
    {
        /// <summary>
        /// List of variables
        /// </summary>
        private List<JDWPLocalVariable> m_lstLocalVariables;

        /// <summary>
        /// Method return variable
        /// </summary>
        private JDWPLocalVariable m_returnVariable;

        /// <summary>
        /// Arguments count
        /// </summary>
        private Int32 m_argCount;

        /// <summary>
        /// Slots count
        /// </summary>
        private Int32 m_slots;

        /// <summary>
        /// Code index (ignored)
        /// </summary>
        private Int64 m_startCodeIndex;

        /// <summary>
        /// Code index (ignored)
        /// </summary>
        private Int64 m_endCodeIndex;

        /// <summary>
        /// Number of lines
        /// </summary>
        private Int32 m_numLines;

        /// <summary>
        /// List of line (Tuple&lt;Location,lineNumber&gt;)
        /// </summary>
        private List<KeyValuePair<JDWPLocation, Int32>> m_lstLines;

        /// <summary>
        /// Indicate if the method contains line information
        /// </summary>
        private Boolean m_bHasLineInfo;

        /// <summary>
        /// Indicate if the method contains line information
        /// </summary>
        internal Boolean ContainsLineInfo
        {
            get
            {
                Boolean bRetVal = false;

                // Reading this property requests the line table from the VM on first use.
                if (InitLineTable())
                {
                    bRetVal = m_bHasLineInfo;
                }

                return bRetVal;
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="virtualMachine">JDWP virtual machine instance</param>
        /// <param name="declaringTypeTag">Declaring type tag</param>
        /// <param name="declaringTypeID">Declaring type id</param>
        /// <param name="methodID">Method id</param>
        /// <param name="name">Member name</param>
        /// <param name="signature">Member signature</param>
        /// <param name="modifiers">Member modifiers</param>
        internal JDWPMethod(JDWPVirtualMachine virtualMachine, JDWPTypeTag declaringTypeTag, Byte[] declaringTypeID, Byte[] methodID, String name, String signature, Int32 modifiers)
            : base(virtualMachine, declaringTypeTag, declaringTypeID, methodID, name, signature, modifiers)
        {
        }

        /// <summary>
        /// Get the variables
        /// </summary>
        /// <param name="lstVariables">List of variables</param>
        /// <returns>True if no error, False otherwise</returns>
        internal Boolean GetVariables(out List<JDWPLocalVariable> lstVariables)
        {
            Boolean bRetVal = false;
            lstVariables = null;

            if (InitVariableTable())
            {
                // The cached list itself is handed out, so changes made by the caller show up in
                // later lookups.
                lstVariables = m_lstLocalVariables;
                bRetVal = true;
            }

            return bRetVal;
        }

        /// <summary>
        /// For each name, returns the variable whose range [CodeIndex, CodeIndex + Length) covers
        /// codeIndex. When two share a name, the later one wins only if its range lies inside the
        /// earlier one's. For example, an outer i at 0 with length 100 and an inner i at 10 with
        /// length 20 give the inner i at index 15 and the outer i at index 50. This needs
        /// InitVariableTable to have succeeded, because m_lstLocalVariables is read directly.
        /// </summary>
        private IEnumerable<JDWPLocalVariable> GetVariablesAtCodeIndex(Int64 codeIndex)
        {
            Dictionary<String, JDWPLocalVariable> variablesAvailable = new Dictionary<string, JDWPLocalVariable>();
            JDWPLocalVariable existingVar;

            foreach(JDWPLocalVariable variable in m_lstLocalVariables)
            {
                if (variable.CodeIndex <= codeIndex && (variable.CodeIndex + variable.Length) > codeIndex)
                {
                    if (variablesAvailable.TryGetValue(variable.Name, out existingVar))
                    {
                        if (existingVar.CodeIndex <= variable.CodeIndex &&
                            (existingVar.CodeIndex + existingVar.Length) >= (variable.CodeIndex + variable.Length))
                        {
                            // Prefer the inner scope variable
                            variablesAvailable[variable.Name] = variable;
                        }
                    }
                    else
                    {
                        variablesAvailable.Add(variable.Name, variable);
                    }
                }
            }

            return variablesAvailable.Values;
        }

        /// <summary>
        /// Get the variables valid for the given code index
        /// </summary>
        /// <param name="lstVariables">List of variables</param>
        /// <param name="codeIndex">Code index</param>
        /// <returns>True if no error, False otherwise</returns>
        internal Boolean GetVariables(out List<JDWPLocalVariable> lstVariables, Int64 codeIndex)
        {
            Boolean bRetVal = false;
            if (GetVariables(out lstVariables))
            {
                // The out list is replaced with a new filtered list, and the cached table is left
                // unchanged.
                lstVariables = new List<JDWPLocalVariable>(GetVariablesAtCodeIndex(codeIndex));
                bRetVal = true;
            }
            return bRetVal;
        }

        /// <summary>
        /// Initialize the variable table
        /// </summary>
        /// <returns>True if no error, False otherwise</returns>
        internal Boolean InitVariableTable()
        {
            // The table is fetched once. A non-null list marks it as loaded, and later calls skip
            // the request to the VM.
            Boolean bRetVal = m_lstLocalVariables != null;
            if (bRetVal == false)
            {
                JDWPRefType declaringType;
                if (GetDeclaringType(out declaringType))
                {
                    JDWPCommand command = new JDWPCommand((Int32)JDWPCommandSet.Method, 
                        (Int32)JDWPCommandSetMethod.VariableTable);
                    JDWPMessageWriter writer = command.DataWriter;
                    // The Method command set expects the declaring type id followed by the method
                    // id.
                    writer.WriteData(declaringType.ID);
                    writer.WriteData(m_id);

                    JDWPReply reply;
                    if (m_virtualMachine.ExecuteCommand(command, out reply))
                    {
                        JDWPMessageReader reader = reply.DataReader;
                        if (reader.ReadData(out m_argCount) && reader.ReadData(out m_slots))
                        {
                            Int64 codeIndex;
                            String name, signature;
                            Int32 length, slot;
                            JDWPLocalVariable variable;
                            Boolean bNoError = true;
                            // The list is created before the entries are parsed. If an entry fails
                            // to read, the list stays non-null but empty, and later calls return
                            // true with no variables. If the argument count or slot count cannot
                            // be read, the list stays null and the next call asks the VM again.
                            m_lstLocalVariables = new List<JDWPLocalVariable>();
                            // m_slots is used as the number of variable entries that follow.
                            for (Int32 i = 0; i < m_slots; i++)
                            {
                                if (!reader.ReadData(out codeIndex) ||
                                    !reader.ReadData(out name) || 
                                    !reader.ReadData(out signature) ||
                                    !reader.ReadData(out length) ||
                                    !reader.ReadData(out slot))
                                {
                                    bNoError = false;
                                    m_lstLocalVariables.Clear();
                                    break;
                                }
                                // Slots below the argument count are marked as arguments.
                                variable = new JDWPLocalVariable(m_virtualMachine, this, codeIndex, name, signature, length, slot, slot < m_argCount);
                                // The "_return" entry, matched case-insensitively, is kept out of
                                // the list. Its presence is what IsFunction and GetReturnTypeName
                                // test.
                                if (String.Equals(name, "_return", System.StringComparison.OrdinalIgnoreCase))
                                {
                                    m_returnVariable = variable;
                                }
                                else
                                {
                                    m_lstLocalVariables.Add(variable);
                                }
                            }
                            bRetVal = bNoError;
                        }
                    }
                }
            }
            return bRetVal;
        }

        /// <summary>
        /// Get the method's declaring type
        /// </summary>
        /// <param name="refType">Type instance</param>
        /// <returns>True on success, False otherwise</returns>
        internal Boolean GetDeclaringType(out JDWPRefType refType)
        {
            return m_virtualMachine.GetRefTypeFromID(m_declaringTypeTag, m_declaringTypeID, out refType);
        }

        /// <summary>
        /// Initialize the line table for this method
        /// </summary>
        /// <returns>True on success, false otherwise</returns>
        internal Boolean InitLineTable()
        {
            // The first call asks the VM, and later calls reuse m_lstLines.
            Boolean bRetVal = m_lstLines != null;
            if (bRetVal == false)
            {
                JDWPRefType declaringType;
                if (GetDeclaringType(out declaringType))
                {
                    JDWPCommand command = new JDWPCommand((Int32)JDWPCommandSet.Method, (Int32)JDWPCommandSetMethod.LineTable);
                    JDWPMessageWriter writer = command.DataWriter;
                    writer.WriteData(declaringType.ID);
                    writer.WriteData(m_id);

                    JDWPReply reply;
                    if (m_virtualMachine.ExecuteCommand(command, out reply))
                    {
                        JDWPMessageReader reader = reply.DataReader;
                        if (reader.ReadData(out m_startCodeIndex) &&
                            reader.ReadData(out m_endCodeIndex) &&
                            reader.ReadData(out m_numLines))
                        {
                            // As with the variable table, a parse failure leaves an empty,
                            // non-null list behind.
                            m_lstLines = new List<KeyValuePair<JDWPLocation, int>>();
                            Int64 codeIndex;
                            Int32 lineNo;
                            JDWPLocation location;
                            Boolean bNoError = true;
                            for (Int32 i = 0; i < m_numLines; i++)
                            {
                                if (!reader.ReadData(out codeIndex) ||
                                    !reader.ReadData(out lineNo))
                                {
                                    bNoError = false;
                                    m_lstLines.Clear();
                                    break;
                                }
                                // These locations always carry the CLASS tag, while GetLocation
                                // uses the declaring type's own tag.
                                location = new JDWPLocation(m_virtualMachine, JDWPTypeTag.CLASS, m_declaringTypeID, m_id, codeIndex);
                                m_lstLines.Add(new KeyValuePair<JDWPLocation, int>(location, lineNo));
                            }
                            bRetVal = bNoError;
                        }
                    }
                }

                // This is set only on a call that finds no cached list, so after an empty list has
                // been cached, ContainsLineInfo keeps reporting the first result.
                m_bHasLineInfo = bRetVal;
            }
            return bRetVal;
        }

        /// <summary>
        /// Find the line number for the given code index
        /// </summary>
        /// <param name="codeIndex">Code index</param>
        /// <param name="lineNumber">Line number</param>
        /// <returns>True on success, false otherwise</returns>
        internal Boolean FindLineNumberByCodeIndex(Int64 codeIndex, out Int32 lineNumber)
        {
            Boolean bRetVal = false;
            lineNumber = -1;

            if (InitLineTable())
            {
                Int32 count = m_lstLines.Count;
                // An empty table gives false, even for indexes inside the method.
                if (count > 0)
                {
                    KeyValuePair<JDWPLocation, Int32> codePair = m_lstLines[0];
                    KeyValuePair<JDWPLocation, Int32> nextPair;
                    for (Int32 i = 1; i < count; i++)
                    {
                        nextPair = m_lstLines[i];
                        // if codeIndex if between
                        if (codeIndex >= codePair.Key.CodeIndex && codeIndex < nextPair.Key.CodeIndex)
                        {
                            lineNumber = codePair.Value;
                            bRetVal = true;
                            break;
                        }
                        codePair = nextPair;
                    }

                    if (bRetVal == false)
                    {
                        if (codeIndex >= codePair.Key.CodeIndex && codeIndex <= m_endCodeIndex)
                        {
                            lineNumber = codePair.Value;
                            bRetVal = true;
                        }
                        else if (codeIndex >= m_startCodeIndex && codeIndex <= m_endCodeIndex)
                        {
                            lineNumber = 1;
                            bRetVal = true;
                        }
                    }
                }
            }
            return bRetVal;
        }

        /// <summary>
        /// Find a visible variable by name
        /// </summary>
        /// <param name="varName">Variable name</param>
        /// <param name="codeIndex">Code index</param>
        /// <param name="variable">JDWPLocalVariable instance if found</param>
        /// <returns>True if found, False otherwise</returns>
        internal Boolean FindVisibleVariableByNameByCodeIndex(string varName, long codeIndex, out JDWPLocalVariable variable)
        {
            Boolean bRetVal = false;
            variable = null;

            if (InitVariableTable())
            {
                // An exact-case match is tried first, so a case-insensitive match is used only
                // when no name matches exactly.
                var varsAtLocation = GetVariablesAtCodeIndex(codeIndex);
                bRetVal = FindIfVariableExists(varName, varsAtLocation, true, out variable);
                if (!bRetVal)
                {
                    bRetVal = FindIfVariableExists(varName, varsAtLocation, false, out variable);
                }
            }
            return bRetVal;
        }

        /// <summary>
        /// Find a variable by name in the given variables
        /// </summary>
        /// <param name="varName">Variable name</param>
        /// <param name="vars">Variables to search</param>
        /// <param name="bCaseSensitive">Compare names case sensitively</param>
        /// <param name="variable">JDWPLocalVariable instance if found</param>
        /// <returns>True if found, False otherwise</returns>
        private Boolean FindIfVariableExists(String varName, IEnumerable<JDWPLocalVariable> vars, Boolean bCaseSensitive, out JDWPLocalVariable variable)
        {
            Boolean bRetValue = false;
            variable = null;

            StringComparison comparison = bCaseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            foreach (var var in vars)
            {
                if (String.Compare(varName, var.Name, comparison) == 0)
                {
                    variable = var;
                    bRetValue = true;
                    break;
                }
            }

            return bRetValue;
        }

        /// <summary>
        /// Check if the method is a function or a procedure
        /// </summary>
        /// <param name="bFunction">Boolean value</param>
        /// <returns>True on success, False otherwise</returns>
        internal Boolean IsFunction(out Boolean bFunction)
        {
            Boolean bRetVal = false;
            bFunction = false;
            if (InitVariableTable())
            {
                // The return value says whether the table could be read. bFunction is true only
                // when a "_return" entry exists.
                bFunction = (m_returnVariable != null);
                bRetVal = true;
            }

            return bRetVal;
        }

        /// <summary>
        /// Get the method return type
        /// </summary>
        /// <param name="name">Name</param>
        /// <returns>True on success, False otherwise</returns>
        internal Boolean GetReturnTypeName(out String name)
        {
            Boolean bRetVal = false;
            name = String.Empty;

            if (InitVariableTable())
            {
                // Procedures have no "_return" entry, so for them this returns false with an empty
                // name.
                if (m_returnVariable != null)
                {
                    bRetVal = JDWPUtils.GetTypeNameFromSignature(m_returnVariable.Signature, out name);
                }
            }

            return bRetVal;
        }

        /// <summary>
        /// Get the method first line location
        /// </summary>
        /// <param name="location">Location</param>
        /// <returns>True on success, False otherwise</returns>
        internal Boolean GetLocation(out JDWPLocation location)
        {
            Boolean bRetVal = false;
            location = null;

            JDWPRefType declaringType;
            if (InitLineTable() && GetDeclaringType(out declaringType))
            {
                // The line table must be loaded because the start code index comes from its reply.
                location = new JDWPLocation(m_virtualMachine, declaringType.TypeTag, declaringType.ID, m_id, m_startCodeIndex);
                bRetVal = true;
            }
            return bRetVal;
        }

        /// <summary>
        /// Find the location for the given line number
        /// </summary>
        /// <param name="lineNo">Line number</param>
        /// <param name="location">Location</param>
        /// <returns>True on success, False otherwise</returns>
        internal Boolean FindLocationByLineNumber(Int32 lineNo, out JDWPLocation location)
        {
            Boolean bRetVal = false;
            location = null;
            if (InitLineTable())
            {
                // This returns the first entry for the line in table order. A line can appear with
                // several code indexes.
                foreach (KeyValuePair<JDWPLocation, Int32> linePair in m_lstLines)
                {
                    if (linePair.Value == lineNo)
                    {
                        location = linePair.Key;
                        bRetVal = true;
                        break;
                    }
                }
            }
            return bRetVal;
        }
    }
}
