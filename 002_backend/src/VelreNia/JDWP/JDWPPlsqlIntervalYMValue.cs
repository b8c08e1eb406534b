namespace VelreNia.JDWP
{
    /// <summary>
    /// An INTERVAL YEAR TO MONTH value whose type name carries the years precision, read once and
    /// cached.
    /// </summary>
    internal class JDWPPlsqlIntervalYMValue : JDWPPlsqlValue
    {
        private int? m_nYearsPrecision;

        internal JDWPPlsqlIntervalYMValue(
            JDWPVirtualMachine virtualMachine,
            byte[] id
            )
            :
                base(virtualMachine, id, JDWPTypeEnum.INTERVALYM)
        {

        }

        /// <summary>
        /// Returns true whenever the base name is found. If the precision cannot be read or is not
        /// positive, only the suffix is dropped. Base name N with precision 4 gives N(4).
        /// </summary>
        internal override bool GetTypeName(out string strTypeName)
        {
            bool bRet = false;
            strTypeName = string.Empty;
            if (base.GetTypeName(out strTypeName))
            {
                if (InitYearsPrecsionField() )
                {
                    if (m_nYearsPrecision > 0)
                    {
                        strTypeName = string.Format("{0}({1})", strTypeName, m_nYearsPrecision);
                    }
                }
                bRet = true;
            }
            return bRet;
        }

        internal bool InitYearsPrecsionField()
        {
            // A cached value skips the round trip. A failure leaves it null, so a later call asks
            // again.
            bool bInitialized = m_nYearsPrecision.HasValue;
            if (!bInitialized)
            {
                JDWPType jdwpType;
                if (GetJDWPType(out jdwpType))
                {
                    JDWPPlsqlIntervalYMType jdwpDSType = jdwpType as JDWPPlsqlIntervalYMType;
                    if (jdwpDSType != null)
                    {
                        JDWPField field = jdwpDSType.YearsPrecisionField;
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
                                int nYearsPrecision;
                                // The reply holds the value count, a tag and the int. Any tag
                                // other than INT is rejected.
                                if (reader.ReadData(out nSize) &&
                                    reader.ReadData(out tag) &&
                                    reader.ReadData(out nYearsPrecision) &&
                                    tag == JDWPTag.INT)
                                {
                                    m_nYearsPrecision = nYearsPrecision;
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
