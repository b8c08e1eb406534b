namespace VelreNia.JDWP
{
    using VelreNia.Data;
    using VelreNia.Data.JDWP;

    /// <summary>
    /// PL/SQL TIMESTAMPLTZ value whose type name gains its seconds precision when known.
    /// </summary>
    internal class JDWPPlsqlTimeStampLTZValue : JDWPPlsqlValue
    {
        private int? m_nSecondsPrecision;

        internal JDWPPlsqlTimeStampLTZValue(JDWPVirtualMachine virtualMachine, byte[] id) :
            base(virtualMachine, id, JDWPTypeEnum.TIMESTAMPLTZ)
        {
        }

        /// <summary>
        /// Returns true whenever the base name is available. An unreadable precision only drops the
        /// suffix.
        /// </summary>
        internal override bool GetTypeName(out string strTypeName)
        {
            var bRes = false;
            strTypeName = string.Empty;

            if (base.GetTypeName(out strTypeName))
            {
                if (this.InitSecondsPrecsionField())
                {
                    // Null or zero keeps the plain name. A precision of 6 appends "(6)".
                    if (this.m_nSecondsPrecision > 0)
                    {
                        strTypeName = string.Format(
                            "{0}({1})", strTypeName, this.m_nSecondsPrecision);
                    }
                }

                bRes = true;
            }

            return bRes;
        }

        /// <summary>
        /// Fetches the precision once. A failed command or a tag other than INT leaves it null, so
        /// a later call retries.
        /// </summary>
        internal bool InitSecondsPrecsionField()
        {
            if (!this.m_nSecondsPrecision.HasValue &&
                this.GetJDWPType(out JDWPType jdwpType) &&
                jdwpType is JDWPPlsqlTimeStampLTZType jdwpPlsqlTimeStampLTZType &&
                jdwpPlsqlTimeStampLTZType.SecondsPrecisionField is JDWPField jdwpSecondsPrecsionField)
            {
                var getValuesCommand = new JDWPCommand(
                        (int)JDWPCommandSetEnum.ObjectReference,
                        (int)JDWPObjectReferenceCommandEnum.GetValues);
                var messageWriter = getValuesCommand.DataWriter;

                // Request layout is the object ID, the field count, then the field ID. The count
                // must match the IDs that follow.
                messageWriter.WriteData(this.m_id);
                messageWriter.WriteData(1);             // fields cout
                messageWriter.WriteData(jdwpSecondsPrecsionField.ID);

                if (this.m_virtualMachine.ExecuteCommand(getValuesCommand, out JDWPReply getValuesReply))
                {
                    var messageReader = getValuesReply.DataReader;

                    if (messageReader.ReadData(out int type)
                        && messageReader.ReadData(out JDWPTag tag)
                        && messageReader.ReadData(out int value)
                        && tag == JDWPTag.INT)
                    {
                        this.m_nSecondsPrecision = value;
                        return true;
                    }
                }
            }

            return this.m_nSecondsPrecision.HasValue;
        }
    }
}
