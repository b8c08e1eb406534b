namespace VelreNia.JDWP
{
    using VelreNia.Data;
    using VelreNia.Data.JDWP;

    /// <summary>
    /// PL/SQL PLSINTEGER value. It caches its min and max bounds, which are not part of the type
    /// name.
    /// </summary>
    internal class JDWPPlsqlPlsIntegerValue : JDWPPlsqlValue
    {
        private int? m_nMinValue;

        private int? m_nMaxValue;

        internal JDWPPlsqlPlsIntegerValue(JDWPVirtualMachine virtualMachine, byte[] id) :
            base(virtualMachine, id, JDWPTypeEnum.PLSINTEGER)
        {
        }

        /// <summary>
        /// Reads the minimum bound once. Only an INT-tagged reply is accepted; anything else leaves
        /// the cache null, so a later call asks again.
        /// </summary>
        internal bool InitMinValueField()
        {
            if (!this.m_nMinValue.HasValue &&
                this.GetJDWPType(out JDWPType jdwpType) &&
                jdwpType is JDWPPlsqlPlsIntegerType jdwpPlsqlPlsIntegerType &&
                jdwpPlsqlPlsIntegerType.MinValueField is JDWPField jdwpMinValueField)
            {
                var getValuesCommand = new JDWPCommand(
                        (int)JDWPCommandSetEnum.ObjectReference,
                        (int)JDWPObjectReferenceCommandEnum.GetValues);
                var messageWriter = getValuesCommand.DataWriter;

                // GetValues takes the object ID, the field count and the field IDs in this order.
                // The count of 1 must match the number of IDs written.
                messageWriter.WriteData(this.m_id);
                messageWriter.WriteData(1);             // fields cout
                messageWriter.WriteData(jdwpMinValueField.ID);

                if (this.m_virtualMachine.ExecuteCommand(getValuesCommand, out JDWPReply getValuesReply))
                {
                    var messageReader = getValuesReply.DataReader;

                    // The reply starts with the value count, then the tag and the value. The count
                    // is only read past.
                    if (messageReader.ReadData(out int type)
                        && messageReader.ReadData(out JDWPTag tag)
                        && messageReader.ReadData(out int value)
                        && tag == JDWPTag.INT)
                    {
                        this.m_nMinValue = value;
                        return true;
                    }
                }
            }

            return this.m_nMinValue.HasValue;
        }

        /// <summary>
        /// Same as the minimum, for the maximum bound. The two are read independently, so either
        /// may be cached alone.
        /// </summary>
        internal bool InitMaxValueField()
        {
            if (!this.m_nMaxValue.HasValue &&
                this.GetJDWPType(out JDWPType jdwpType) &&
                jdwpType is JDWPPlsqlPlsIntegerType jdwpPlsqlPlsIntegerType &&
                jdwpPlsqlPlsIntegerType.MaxValueField is JDWPField jdwpMaxValueField)
            {
                var getValuesCommand = new JDWPCommand(
                        (int)JDWPCommandSetEnum.ObjectReference,
                        (int)JDWPObjectReferenceCommandEnum.GetValues);
                var messageWriter = getValuesCommand.DataWriter;

                messageWriter.WriteData(this.m_id);
                messageWriter.WriteData(1);             // fields cout
                messageWriter.WriteData(jdwpMaxValueField.ID);

                if (this.m_virtualMachine.ExecuteCommand(getValuesCommand, out JDWPReply getValuesReply))
                {
                    var messageReader = getValuesReply.DataReader;

                    if (messageReader.ReadData(out int type)
                        && messageReader.ReadData(out JDWPTag tag)
                        && messageReader.ReadData(out int value)
                        && tag == JDWPTag.INT)
                    {
                        this.m_nMaxValue = value;
                        return true;
                    }
                }
            }

            return this.m_nMaxValue.HasValue;
        }
    }
}
