namespace VelreNia.JDWP
{
    /// <summary>
    /// A FLOAT value whose type name carries the binary precision, read once from the debuggee and
    /// then cached.
    /// </summary>
    internal class JDWPPlsqlFloatValue : JDWPPlsqlValue
    {
        private int? m_nBinaryPrecision;

        internal JDWPPlsqlFloatValue(
            JDWPVirtualMachine virtualMachine,
            byte[] id
            )
            :
                base(virtualMachine, id, JDWPTypeEnum.FLOAT)
        {

        }

        /// <summary>
        /// Returns true whenever the base name is found. If the precision cannot be read or is not
        /// positive, only the suffix is dropped. Base name N with precision 126 gives N(126).
        /// </summary>
        internal override bool GetTypeName(out string strTypeName)
        {
            bool bRet = false;
            strTypeName = string.Empty;
            if (base.GetTypeName(out strTypeName))
            {
                if (InitBinaryPrecisionField())
                {
                    if (m_nBinaryPrecision > 0)
                    {
                        strTypeName = string.Format("{0}({1})", strTypeName, m_nBinaryPrecision);
                    }
                }
                bRet = true;
            }
            return bRet;
        }


        private bool InitBinaryPrecisionField()
        {
            // A cached precision skips the round trip. A failure leaves it null, so the next call
            // tries again.
            bool bInitialized = m_nBinaryPrecision.HasValue;
            if (!bInitialized)
            {
                JDWPType jdwpType;
                if (GetJDWPType(out jdwpType))
                {
                    JDWPPlsqlFloatType jdwpFloatType = jdwpType as JDWPPlsqlFloatType;
                    if (jdwpFloatType != null)
                    {
                        JDWPField field = jdwpFloatType.BinaryPrecisionField;
                        if (field != null)
                        {
                            JDWPCommand command = new JDWPCommand(JDWPCmdSetEnum.OBJECT_REFERENCE, (byte)JDWPCmdObjRefEnum.GET_VALUES);

                            JDWPMessageWriter writer = command.DataWriter;
                            writer.WriteData(m_id);
                            writer.WriteData(1);
                            writer.WriteData(field.ID);

                            JDWPReply reply;
                            if (m_virtualMachine.ExecuteCommand(command, out reply))
                            {
                                JDWPMessageReader reader = reply.DataReader;
                                int nSize;
                                JDWPTag tag;
                                int nBinaryPrecision;
                                // The reply holds the value count, a tag and the int. Any tag
                                // other than INT is rejected.
                                if (reader.ReadData(out nSize) &&
                                    reader.ReadData(out tag) &&
                                    reader.ReadData(out nBinaryPrecision) &&
                                    tag == JDWPTag.INT)
                                {
                                    m_nBinaryPrecision = nBinaryPrecision;
                                    bInitialized = true;
                                }
                            }
                        }
                    }
                }
            }
            return bInitialized;
        }
    }
}
