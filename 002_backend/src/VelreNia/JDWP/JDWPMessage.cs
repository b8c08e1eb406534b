using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace VelreNia.JDWP
{
    // Class JDWPCommand is one of the core classes of Marlin. This class represents a command (packet) sending to the target VM
    // Marlin sends this command(packet) to the target VM through socket.
    // Command message from debugger
    internal class JDWPCommand
    {
        private int m_len;      // message length including header
        private int m_id;       // command ID
        private byte m_flags;   // flag is bit field. bit0 : 0 comamnd packet, 1 reply packet 
        private byte m_cmdSet;  // command set
        private byte m_cmd;     // command number in the command set
        private JDWPMessageWriter m_dataWriter;   // actual data to the target VM (not header part)
        private static int s_idGen; //ID generator

        internal const byte Object_Reference_ReferenceType = ObjRefCmdSet.REFERENCETYPE;
        internal const byte Object_Reference_GetValues = ObjRefCmdSet.GETVALUES;
        internal const byte Object_Reference_SetValues = ObjRefCmdSet.SETVALUES;
        internal const byte String_Reference_Value = StringRefCmdSet.VALUE;
        internal const byte Array_Reference_Length = ArrRefCmdSet.LENGTH;
        internal const byte Array_Reference_GetValues = ArrRefCmdSet.GETVALUES;

        internal JDWPMessageWriter DataWriter
        {
            get { return m_dataWriter;}
        }

        internal JDWPCommand(byte cmdSet, byte cmd)
        {
            // Each new command takes the next value of a counter shared by all instances. JDWP
            // replies carry the id of the command they answer.
            m_id = s_idGen++;
            // Header size is 4 bytes of length, 4 of id, then one byte each for flags, command set
            // and command: 4+4+1+1+1 = 11.
            m_len = 11;
            m_flags = 0;
            m_cmdSet = cmdSet;
            m_cmd = cmd;
            m_dataWriter = new JDWPMessageWriter();
        }

        // Emit command packet
        internal byte[] GetCommandMessage()
        {
            List<byte> commandData = this.DataWriter.Data;

            // m_len starts at the 11-byte header and each call adds the payload size to it. For
            // example, a 16-byte payload gives 27 on the first call and 43 on a second call for
            // the same command.
            m_len += commandData.Count;

            // command writer
            JDWPMessageWriter commandWriter = new JDWPMessageWriter();
            // Header fields are written in wire order, and the payload follows unchanged.
            commandWriter.WriteData(m_len);
            commandWriter.WriteData(m_id);
            commandWriter.WriteData(m_flags);
            commandWriter.WriteData(m_cmdSet);
            commandWriter.WriteData(m_cmd);
            if (commandData.Count > 0)
            {
                commandWriter.WriteData(commandData.ToArray(), false); //already converted
            }

            return commandWriter.Data.ToArray();
        }
    }

    /**************************************************************
     *                       Message Reader
     *************************************************************/
    // Marlin receives packet(command or reply) from target VM. When Marlin retrieves the packets thet can't understand, JDWPMessageReader helps to read the packet.
    // Message reader
    internal class JDWPMessageReader
    {
        /// <summary>
        /// Reads values in sequence from one packet. Each ReadData returns false rather than
        /// throwing when the data runs short, and in that case it leaves the index where it was.
        /// </summary>
        private byte[] m_data;
        private int m_dataIndex;

        internal JDWPMessageReader(byte[] data)
        {
            m_data = data;
            m_dataIndex = 0;
        }

        // Read a bytes and make a byte value out of it.
        internal bool ReadData(out byte data)
        {
            data = 0;
            if (m_dataIndex + 1 > m_data.Length)
            {
                return false;
            }
            
            data = m_data[m_dataIndex];

            m_dataIndex++;
            
            return true;
        }

        // Read short (2-byte) value
        internal bool ReadData(out short data)
        {
            data = 0;
            int size = 2;

            if (m_dataIndex + size > m_data.Length)
            {
                return false;
            }

            if (BitConverter.IsLittleEndian)
            {
                // The multi-byte reads swap bytes inside m_data itself, so a region can be decoded
                // only once. Reading the same bytes again would see them reversed.
                Array.Reverse(m_data, m_dataIndex, size);
            }

            data = BitConverter.ToInt16(m_data, m_dataIndex);

            m_dataIndex += size;

            return true;
        }

        // Read signed integer type data
        internal bool ReadData(out int data)
        {
            data = 0;
            int size = 4;

            if (m_dataIndex + size > m_data.Length)
            {
                return false;
            }

            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(m_data, m_dataIndex, size);
            }

            data = BitConverter.ToInt32(m_data, m_dataIndex);

            m_dataIndex += size;

            return true;
        }

        // Read signed long value
        internal bool ReadData(out long data)
        {
            data = 0;
            int size = 8;

            if (m_dataIndex + size > m_data.Length)
            {
                return false;
            }

            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(m_data, m_dataIndex, size);
            }

            data = BitConverter.ToInt64(m_data, m_dataIndex);

            m_dataIndex += size;

            return true;
        }

        // Read string value
        // JDWP spec : [length(int), string(utf)]
        internal bool ReadData(out string data)
        {
            data = String.Empty;

            int len;
            // The 4-byte length is consumed even when the string body turns out to be short, so a
            // false return leaves the index past the length. A length of 0 yields an empty string.
            if (!this.ReadData(out len))
            {
                return false;
            }

            if (m_dataIndex + len > m_data.Length)
            {
                return false;
            }

            data = Encoding.UTF8.GetString(m_data, m_dataIndex, len);

            m_dataIndex += len;

            return true;
        }

        // Read bool data
        internal bool ReadData(out bool data)
        {
            data = false;
            int length = sizeof(bool);

            if (m_dataIndex + length > m_data.Length)
            {
                return false;
            }

            // sizeof(bool) is 1, and ToBoolean treats any nonzero byte as true.
            data = BitConverter.ToBoolean(m_data, m_dataIndex);

            m_dataIndex += length;

            return true;
        }

        // Read byte array data
        internal bool ReadData(out byte[] data, int datalength)
        {
            data = null;
            if (m_dataIndex + datalength > m_data.Length)
            {
                return false;
            }

            data = new byte[datalength];
            Array.Copy(m_data, m_dataIndex, data, 0, datalength);
            m_dataIndex += datalength;

            // On little-endian hosts the copy is reversed, so the array holds the least
            // significant byte first rather than wire order. m_data itself is left as it was.
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(data);
            }
            return true;
        }

        // Read TypeTag enum data
        internal bool ReadData(out JDWPTypeTag data)
        {
            data = JDWPTypeTag.ARRAY;
            byte tempValue;
            if (this.ReadData(out tempValue))
            {
                data = (JDWPTypeTag)tempValue;
                // An undefined tag still consumes its byte and leaves the cast value in data, but
                // the method reports false.
                return Enum.IsDefined(typeof(JDWPTypeTag), data);
            }
            return false;
        }

        // Read Tag data
        internal bool ReadData(out JDWPTag data)
        {
            data = JDWPTag.ARRAY;
            byte tempValue;
            if (this.ReadData(out tempValue))
            {
                data = (JDWPTag)tempValue;
                return Enum.IsDefined(typeof(JDWPTag), data);
            }
            return false;
        }

        // Read ClassStatus data
        internal bool ReadData(out JDWPClassStatus data)
        {
            data = JDWPClassStatus.CLASS_STATUS_ERROR;
            Int32 tempValue;
            if (this.ReadData(out tempValue))
            {
                // Any 32-bit value is accepted here, with no check against the enum's defined
                // members.
                data = (JDWPClassStatus)tempValue;
                return true;
            }
            return false;
        }

        // Read location data
        internal bool ReadData(out JDWPLocation location, JDWPVirtualMachine virtualMachine)
        {
            bool bRet = false;
            location = null;
            JDWPTypeTag typeTag;
            byte[] classID;
            byte[] methodID;
            long index;

            // The fields are read in this order: type tag, class id, method id, then the 8-byte
            // code index. The id widths come from the sizes the VM reported. A failure part-way
            // leaves the index after the last field read.
            if (ReadData(out typeTag) &&
                ReadData(out classID, virtualMachine.VMProperties.RefTypIDSize) &&
                ReadData(out methodID, virtualMachine.VMProperties.MethodIDSize) &&
                ReadData(out index))
            {
                location = new JDWPLocation(virtualMachine, typeTag, classID, methodID, index);
                bRet = true;
            }

            return bRet;
        }

        // Calculate the packet size
        internal static int GetPacketSize(List<byte> lstBytes)
        {
            // Fewer than 4 bytes means the length prefix has not fully arrived, and 0 is returned.
            if (lstBytes.Count < 4)
            {
                return 0;
            }

            byte[] bytes = new byte[4];
            lstBytes.CopyTo(0, bytes, 0, 4);

            // The length is big-endian: bytes 00 00 00 1B give 27, a count that includes the
            // 11-byte header.
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(bytes);
            }

            return BitConverter.ToInt32(bytes, 0);
        }

        // Check if this is command response or command
        // flags field is bit field. 0 - command packet, 1 - command response packet
        internal static bool IsCommandReply(List<byte> lstBytes)
        {
            // With fewer than 9 bytes the flags byte is not there yet, and the packet is treated
            // as not a reply.
            if (lstBytes.Count < 9)
            {
                return false;
            }

            // Offset 8 is the flags byte after the 4-byte length and the 4-byte id. Any nonzero
            // value counts as a reply.
            return lstBytes[8] != 0;
        }

        // skip to parse the rest of data. 
        internal bool SkipData(int datalength)
        {
            if (m_dataIndex + datalength > m_data.Length)
            {
                return false;
            }

            m_dataIndex += datalength;

            return true;
        }
    }
}
