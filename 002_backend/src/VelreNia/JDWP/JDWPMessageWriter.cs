/*
 * Builds an outgoing message body by appending to one growing byte list, which Data returns
 * directly. Numbers become most-significant byte first, strings a byte count plus UTF-8, and
 * locations their four parts in order.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace VelreNia.JDWP
{
    internal class JDWPMessageWriter
    {
        private List<byte> m_data;
        internal List<byte> Data
        {
            get { return m_data; }
        }

        internal JDWPMessageWriter()
        {
            m_data = new List<byte>();
        }

        internal void WriteData(byte data)
        {
            m_data.Add(data);
        }

        internal void WriteData(byte[] data, bool bReverse)
        {
            int iNewDataIndex = m_data.Count;

            m_data.AddRange(data);
            // Only the newly appended range is reversed, so earlier bytes keep their place. For
            // example, the int 1 arrives from BitConverter as 01 00 00 00 on a little-endian host
            // and is stored as 00 00 00 01.
            if (bReverse && BitConverter.IsLittleEndian)
            {
                m_data.Reverse(iNewDataIndex, m_data.Count - iNewDataIndex);
            }
        }

        internal void WriteData(int data)
        {
            WriteData(BitConverter.GetBytes(data));
        }

        internal void WriteData(long data)
        {
            WriteData(BitConverter.GetBytes(data));
        }

        internal void WriteData(string data)
        {
            byte[] bryData = Encoding.UTF8.GetBytes(data);
            int iDataLength = bryData.Length;

            // The prefix is the UTF-8 byte count, not the character count, and goes through the
            // int overload so it is reordered; the text bytes keep their order.
            WriteData(iDataLength);
            WriteData(bryData, false);
        }

        internal void WriteData(byte[] data)
        {
            WriteData(data, true);
        }

        internal void WriteData(JDWPLocation data)
        {
            WriteData((byte)data.TypeTag);
            WriteData(data.ClassID);
            WriteData(data.MethodID);
            WriteData(data.CodeIndex);
        }
    }
}
