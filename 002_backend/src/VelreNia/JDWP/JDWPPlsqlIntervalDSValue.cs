namespace VelreNia.JDWP
{
    /// <summary>
    /// An INTERVAL DAY TO SECOND value whose type name carries the days and seconds precision, each
    /// read once and cached.
    /// </summary>
    internal class JDWPPlsqlIntervalDSValue : JDWPPlsqlValue
    {
        private int? m_nDaysPrecision;
        private int? m_nSecondsPrecsion;

        internal JDWPPlsqlIntervalDSValue(
            JDWPVirtualMachine virtualMachine,
            byte[] id
            )
            :
                base(virtualMachine, id, JDWPTypeEnum.INTERVALDS)
        {

        }

        /// <summary>
        /// Both precisions must load, and the suffix appears only when the seconds precision is
        /// positive. Days 2 and seconds 6 give N(2, 6). Returns true whenever the base name is
        /// found, even if neither precision loads.
        /// </summary>
        internal override bool GetTypeName(out string strTypeName)
        {
            bool bRet = false;
            strTypeName = string.Empty;
            if (base.GetTypeName(out strTypeName))
            {
                // The days lookup runs first. If it fails, the seconds lookup is skipped for this
                // call.
                if (InitDaysPrecsionField() &&
                    InitSecondsPrecsionField())
                {
                    if (m_nSecondsPrecsion > 0)
                    {
                        strTypeName = string.Format("{0}({1}, {2})", strTypeName, m_nDaysPrecision, m_nSecondsPrecsion);
                    }
                }
                bRet = true;
            }
            return bRet;
        }


        private bool InitDaysPrecsionField()
        {
            // A cached value skips the round trip. A failure leaves it null, so a later call asks
            // again.
            bool bInitialized = m_nDaysPrecision.HasValue;
            if (!bInitialized)
            {
                JDWPType jdwpType;
                if (GetJDWPType(out jdwpType))
                {
                    JDWPPlsqlIntervalDSType jdwpDSType = jdwpType as JDWPPlsqlIntervalDSType;
                    if (jdwpDSType != null)
                    {
                        JDWPField field = jdwpDSType.DaysPrecisionField;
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
                                int nDaysPrecision;
                                // The reply holds the value count, a tag and the int. Any tag
                                // other than INT is rejected.
                                if (reader.ReadData(out nSize) &&
                                    reader.ReadData(out tag) &&
                                    reader.ReadData(out nDaysPrecision) &&
                                    tag == JDWPTag.INT)
                                {
                                    m_nDaysPrecision = nDaysPrecision;
                                    bInitialized = true;
                                }
                            }
                        }
                    }
                }
            }
            return bInitialized;
        }

        private bool InitSecondsPrecsionField()
        {
            // A cached value skips the round trip. A failure leaves it null, so a later call asks
            // again.
            bool bInitialized = m_nSecondsPrecsion.HasValue;
            if (!bInitialized)
            {
                JDWPType jdwpType;
                if (GetJDWPType(out jdwpType))
                {
                    JDWPPlsqlIntervalDSType jdwpDSType = jdwpType as JDWPPlsqlIntervalDSType;
                    if (jdwpDSType != null)
                    {
                        JDWPField field = jdwpDSType.SecondsPrecisionField;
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
                                int nSecondsPrecision;
                                // The reply holds the value count, a tag and the int. Any tag
                                // other than INT is rejected.
                                if (reader.ReadData(out nSize) &&
                                    reader.ReadData(out tag) &&
                                    reader.ReadData(out nSecondsPrecision) &&
                                    tag == JDWPTag.INT)
                                {
                                    m_nSecondsPrecsion = nSecondsPrecision;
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
