using System;
using System.Collections.Generic;

namespace VelreNia.JDWP
{
    /// <summary>
    /// A reference type whose methods, nested types, source name and source text are each fetched
    /// on first use and then cached.
    /// </summary>
    internal class JDWPRefType : JDWPType
    {
        private List<JDWPMethod> m_lstMethods;
        private List<JDWPRefType> m_lstNestedTypes;
        private string m_sourceName;
        private string m_sourceCode;
        internal string SourceCode => m_sourceCode;

        /// <summary>
        /// The type starts as REFERENCE and not PL/SQL. InitSignature later replaces the type enum
        /// with one derived from the signature.
        /// </summary>
        protected JDWPRefType(
            JDWPVirtualMachine virtualMachine,
            JDWPTypeTag typeTag,
            byte[] id,
            string signature,
            JDWPClassStatus status
            )
            : base(virtualMachine, typeTag, id, signature, status, JDWPTypeEnum.REFERENCE, false)
        {

        }

        /// <summary>
        /// Fields load first, then the signature, then the status. Any failure leaves the type
        /// uninitialized, so the next Initialize repeats every step.
        /// </summary>
        protected override bool InitializeType()
        {
            bool bRet = false;

            if (base.InitializeType() &&
                InitSignature() &&
                InitStatus())
            {
                bRet = true;
            }

            return bRet;
        }

        protected bool InitSignature()
        {
            // Once the type is initialized, the signature is already known and no request is sent.
            if (m_bInitialized == true)
            {
                return true;
            }

            bool bRet = false;

            JDWPCommand command = new JDWPCommand(JDWPCmdSetEnum.REFERENCE_TYPE, (byte)JDWPCmdRefTypeEnum.SIGNATURE);

            JDWPMessageWriter writer = command.DataWriter;
            writer.WriteData(m_id);

            JDWPReply reply;
            if (m_virtualMachine.ExecuteCommand(command, out reply))
            {
                JDWPMessageReader reader = reply.DataReader;

                if (reader.ReadData(out m_signature))
                {
                    // The type enum is derived from the signature just read, replacing the
                    // REFERENCE value set in the constructor.
                    m_typeEnum = JDWPUtils.GetPLSQLTypeEnum(m_signature);

                    bRet = true;
                }
            }
            return bRet;
        }

        protected bool InitStatus()
        {
            if (m_bInitialized == true)
            {
                return true;
            }

            bool bRet = false;

            JDWPCommand command = new JDWPCommand(JDWPCmdSetEnum.REFERENCE_TYPE, (byte)JDWPCmdRefTypeEnum.STATUS);

            JDWPMessageWriter writer = command.DataWriter;
            writer.WriteData(m_id);

            JDWPReply reply;
            if (m_virtualMachine.ExecuteCommand(command, out reply))
            {
                JDWPMessageReader reader = reply.DataReader;

                if (reader.ReadData(out m_status))
                {
                    bRet = true;
                }
            }
            return bRet;
        }

        protected bool InitMethods()
        {
            // A non-null list means the methods have already been requested.
            if (m_lstMethods != null)
            {
                return true;
            }

            bool bRet = false;

            JDWPCommand command = new JDWPCommand(JDWPCmdSetEnum.REFERENCE_TYPE, (byte)JDWPCmdRefTypeEnum.METHODS);

            JDWPMessageWriter writer = command.DataWriter;
            writer.WriteData(m_id);

            JDWPReply reply;
            if (m_virtualMachine.ExecuteCommand(command, out reply))
            {
                JDWPMessageReader reader = reply.DataReader;
                int nMethodsCount;
                if (reader.ReadData(out nMethodsCount))
                {
                    bool bReadSucceeded = true;

                    m_lstMethods = new List<JDWPMethod>();
                    for (int i = 0; i < nMethodsCount; i++)
                    {
                        byte[] methodID;
                        string strName, strSignature;
                        int nModBits;
                        // Method IDs are read with the VM's method ID size. One bad entry empties
                        // the list and makes the call return false.
                        if (!reader.ReadData(out methodID, m_virtualMachine.VMProperties.MethodIDSize) ||
                           !reader.ReadData(out strName) ||
                           !reader.ReadData(out strSignature) ||
                           !reader.ReadData(out nModBits))
                        {
                            bReadSucceeded = false;
                            m_lstMethods.Clear();
                            break;
                        }

                        JDWPMethod method = new JDWPMethod(m_virtualMachine, m_typeTag, m_id, methodID, strName, strSignature, nModBits);

                        m_lstMethods.Add(method);
                    }
                    bRet = bReadSucceeded;
                }
            }
            return bRet;
        }

        internal bool InitNestedTypes()
        {
            if (m_lstNestedTypes != null)
            {
                return true;
            }

            bool bRet = false;

            JDWPCommand command = new JDWPCommand(JDWPCmdSetEnum.REFERENCE_TYPE, (byte)JDWPCmdRefTypeEnum.NESTED_TYPES);

            JDWPMessageWriter writer = command.DataWriter;
            writer.WriteData(m_id);

            JDWPReply reply;
            if (m_virtualMachine.ExecuteCommand(command, out reply))
            {
                JDWPMessageReader reader = reply.DataReader;
                int nClassCount;
                if (reader.ReadData(out nClassCount))
                {
                    bool bReadSucceeded = true;

                    m_lstNestedTypes = new List<JDWPRefType>();
                    for (int i = 0; i < nClassCount; i++)
                    {
                        JDWPTypeTag typeTag;
                        byte[] typeID;
                        if (!reader.ReadData(out typeTag) ||
                            !reader.ReadData(out typeID, m_virtualMachine.VMProperties.RefTypIDSize)
                            )
                        {
                            bReadSucceeded = false;
                            m_lstNestedTypes.Clear();
                            break;
                        }

                        // Nested types are created without a signature or status and are not
                        // initialized here. Callers must call Initialize before using them.
                        JDWPRefType reftype = new JDWPRefType(m_virtualMachine, typeTag, typeID, null, JDWPClassStatus.CLASS_STATUS_ERROR);

                        m_lstNestedTypes.Add(reftype);
                    }
                    bRet = bReadSucceeded;
                }
            }
            return bRet;
        }

        protected bool InitSourceName()
        {
            if (m_sourceName != null)
            {
                return true;
            }

            bool bRet = false;

            JDWPCommand command = new JDWPCommand(JDWPCmdSetEnum.REFERENCE_TYPE, (byte)JDWPCmdRefTypeEnum.SOURCE_FILE);

            JDWPMessageWriter writer = command.DataWriter;
            writer.WriteData(m_id);

            JDWPReply reply;
            if (m_virtualMachine.ExecuteCommand(command, out reply))
            {
                JDWPMessageReader reader = reply.DataReader;
                if (reader.ReadData(out m_sourceName))
                {
                    bRet = true;
                }
            }
            return bRet;
        }

        internal bool InitSourceCode()
        {
            if (m_sourceCode != null)
            {
                return true;
            }

            bool bRet = false;

            // The source text comes from the PL/SQL engine command set, not from the standard
            // reference type commands.
            JDWPCommand command = new JDWPCommand(
                JDWPCmdSetEnum.DATABASE_ACCESS_PLSQL_ENGINE,
                (byte)JDWPCmdPlsqlEngineEnum.GET_SOURCE);

            JDWPMessageWriter writer = command.DataWriter;
            writer.WriteData(m_id);
            // The request is the type ID followed by a zero byte.
            writer.WriteData((byte)0);

            JDWPReply reply;
            if (m_virtualMachine.ExecuteCommand(command, out reply))
            {
                JDWPMessageReader reader = reply.DataReader;

                byte unknownByte;
                byte[] typeID;
                string unknownString;

                // The leading byte, type ID and string are read only to reach the source text.
                // Their values are not kept.
                if (reader.ReadData(out unknownByte) &&
                    reader.ReadData(out typeID, m_virtualMachine.VMProperties.RefTypIDSize) &&
                    reader.ReadData(out unknownString) &&
                    reader.ReadData(out m_sourceCode))
                {
                    bRet = true;
                }
            }
            return bRet;
        }

        internal bool GetMethodFromID(byte[] methodID, out JDWPMethod method)
        {
            bool bRet = false;
            method = null;
            if (InitMethods())
            {
                // This is a linear scan comparing IDs with IsSameID. It returns false when the
                // methods cannot be loaded or no ID matches.
                foreach (JDWPMethod currentMethod in m_lstMethods)
                {
                    if (JDWPUtils.IsSameID(currentMethod.ID, methodID))
                    {
                        method = currentMethod;
                        bRet = true;
                        break;
                    }
                }
            }
            return bRet;
        }

        internal bool GetSourceName(out string sourceName)
        {
            bool bRet = false;
            sourceName = String.Empty;
            if (InitSourceName())
            {
                sourceName = m_sourceName;
                bRet = true;
            }
            return bRet;
        }

        internal bool GetLocationOfLine(int lineNo, out JDWPLocation location)
        {
            bool bRet = false;
            location = null;
            if (InitMethods())
            {
                // The first method that contains the line wins.
                foreach (JDWPMethod method in m_lstMethods)
                {
                    if (method.FindLocationByLineNumber(lineNo, out location))
                    {
                        bRet = true;
                        break;
                    }
                }
            }
            return bRet;
        }

        internal bool GetLocationOfLineAndColumn(int lineNo, int colNo, out JDWPLocation location)
        {
            bool bRet = false;
            location = null;
            if (InitMethods())
            {
                foreach (JDWPMethod method in m_lstMethods)
                {
                    JDWPLocation methodLocation;
                    if( method.FindLocationByLineNumber(lineNo, out methodLocation) )
                    {
                        // Columns are 1-based and become offsets from the line's code index. Code
                        // index 40 with column 5 gives 44.
                        if (colNo == 1)
                            location = methodLocation;
                        else //PL/SQL uses 1 as OFFSET of line
                            location = new JDWPLocation(m_virtualMachine,methodLocation.TypeTag, methodLocation.ClassID, methodLocation.MethodID, methodLocation.CodeIndex + colNo - 1);
                        bRet = true;
                        break;
                    }
                }
            }
            return bRet;
        }

    }
}
