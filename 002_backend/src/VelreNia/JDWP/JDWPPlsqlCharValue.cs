namespace VelreNia.JDWP
{
    /// <summary>
    /// A CHAR value whose type name carries the declared length, read once from the debuggee and
    /// then cached.
    /// </summary>
    internal class JDWPPlsqlCharValue : JDWPPlsqlValue
    {
        private int? m_nLength;

        internal JDWPPlsqlCharValue(
            JDWPVirtualMachine virtualMachine,
            byte[] id
            )
            :
                base(virtualMachine, id, JDWPTypeEnum.CHAR)
        {

        }

        /// <summary>
        /// Returns true whenever the base name is found. If the length cannot be read or is not
        /// positive, only the suffix is dropped. Base name N with length 20 gives N(20).
        /// </summary>
        internal override bool GetTypeName(out string strTypeName)
        {
            bool bRet = false;
            strTypeName = string.Empty;
            if (base.GetTypeName(out strTypeName))
            {
                if (InitLengthField())
                {
                    if (m_nLength > 0)
                    {
                        strTypeName = string.Format("{0}({1})", strTypeName, m_nLength);
                    }
                }
                bRet = true;
            }
            return bRet;
        }


        private bool InitLengthField()
        {
            // A cached length skips the round trip. A failure leaves it null, so the next call
            // tries again.
            bool bInitialized = m_nLength.HasValue;
            if( !bInitialized )
            {
                JDWPType jdwpType;
                if (GetJDWPType(out jdwpType))
                {
                    JDWPPlsqlCharType jdwpCharType = jdwpType as JDWPPlsqlCharType;
                    if (jdwpCharType != null && jdwpCharType.LengthField != null)
                    {
                        JDWPCommand command = new JDWPCommand(JDWPCmdSetEnum.OBJECT_REFERENCE, (byte)JDWPCmdObjRefEnum.GET_VALUES);

                        JDWPMessageWriter writer = command.DataWriter;
                        writer.WriteData(m_id);
                        writer.WriteData(1);

                        JDWPPlsqlCharType jdwpCharType2 = jdwpType as JDWPPlsqlCharType;
                        if (jdwpCharType2 != null && jdwpCharType2.LengthField != null && jdwpCharType2.LengthField.ID != null)
                            writer.WriteData(jdwpCharType2.LengthField.ID);

                        JDWPReply reply;
                        if (m_virtualMachine.ExecuteCommand(command, out reply))
                        {
                            JDWPMessageReader reader = reply.DataReader;
                            int nSize;
                            JDWPTag tag;
                            int nMaxLength;
                            // The reply holds the value count, a tag and the int. Any tag other
                            // than INT is rejected.
                            if (reader.ReadData(out nSize) &&
                                reader.ReadData(out tag) &&
                                reader.ReadData(out nMaxLength) &&
                                tag == JDWPTag.INT)
                            {
                                m_nLength = nMaxLength;
                                bInitialized = true;
                            }
                        }
                    }
                }
            }
            return bInitialized;
        }
    }
}
