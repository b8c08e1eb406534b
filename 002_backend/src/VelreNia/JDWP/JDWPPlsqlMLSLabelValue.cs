namespace VelreNia.JDWP
{
    using VelreNia.Data;
    using VelreNia.Data.JDWP;

    /// <summary>
    /// PL/SQL MLSLABEL value. It caches the max length but does not add it to the type name.
    /// </summary>
    internal class JDWPPlsqlMLSLabelValue : JDWPPlsqlValue
    {
        private int? m_nMaxLength;

        internal JDWPPlsqlMLSLabelValue(JDWPVirtualMachine virtualMachine, byte[] id) :
            base(virtualMachine, id, JDWPTypeEnum.MLSLABEL)
        {
        }

        /// <summary>
        /// A successful read is cached and never repeated. A failed command or a non-INT tag leaves
        /// the value null, so a later call retries.
        /// </summary>
        internal bool InitMaxLengthField()
        {
            if (!this.m_nMaxLength.HasValue &&
                this.GetJDWPType(out JDWPType jdwpType) &&
                jdwpType is JDWPPlsqlMLSLabelType jdwpPlsqlMLSLabelType &&
                jdwpPlsqlMLSLabelType.MaxLengthField is JDWPField jdwpMaxLengthField)
            {
                var getValuesCommand = new JDWPCommand(
                        (int)JDWPCommandSetEnum.ObjectReference,
                        (int)JDWPObjectReferenceCommandEnum.GetValues);
                var messageWriter = getValuesCommand.DataWriter;

                // Request layout is the object ID, the field count, then the field ID.
                messageWriter.WriteData(this.m_id);
                messageWriter.WriteData(1);             // fields cout
                messageWriter.WriteData(jdwpMaxLengthField.ID);

                if (this.m_virtualMachine.ExecuteCommand(getValuesCommand, out JDWPReply getValuesReply))
                {
                    var messageReader = getValuesReply.DataReader;

                    if (messageReader.ReadData(out int type)
                        && messageReader.ReadData(out JDWPTag tag)
                        && messageReader.ReadData(out int value)
                        && tag == JDWPTag.INT)
                    {
                        this.m_nMaxLength = value;
                        return true;
                    }
                }
            }

            return this.m_nMaxLength.HasValue;
        }
    }
}
