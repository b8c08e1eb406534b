namespace VelreNia.JDWP
{
    using VelreNia.Data;
    using VelreNia.Data.JDWP;

    /// <summary>
    /// PL/SQL NCHAR value whose type name carries its length once read.
    /// </summary>
    internal class JDWPPlsqlNCharValue : JDWPPlsqlValue
    {
        private int? m_nLength;

        internal JDWPPlsqlNCharValue(JDWPVirtualMachine virtualMachine, byte[] id) :
            base(virtualMachine, id, JDWPTypeEnum.NCHAR)
        {
        }

        /// <summary>
        /// True whenever the base name is available. The length suffix is optional and is dropped
        /// if the read fails.
        /// </summary>
        internal override bool GetTypeName(out string strTypeName)
        {
            var bRes = false;
            strTypeName = string.Empty;

            if (base.GetTypeName(out strTypeName))
            {
                if (this.InitLengthField())
                {
                    // Null or non-positive keeps the plain name. A length of 10 appends "(10)".
                    if (this.m_nLength > 0)
                    {
                        strTypeName = string.Format(
                            "{0}({1})", strTypeName, this.m_nLength);
                    }
                }

                bRes = true;
            }

            return bRes;
        }

        /// <summary>
        /// Fetches the length once. A reply tagged other than INT or a failed command leaves the
        /// cache null, so a later call asks again.
        /// </summary>
        internal bool InitLengthField()
        {
            if (!this.m_nLength.HasValue &&
                this.GetJDWPType(out JDWPType jdwpType) &&
                jdwpType is JDWPPlsqlNCharType jdwpPlsqlNCharType &&
                jdwpPlsqlNCharType.LengthField is JDWPField jdwpLengthField)
            {
                var getValuesCommand = new JDWPCommand(
                        (int)JDWPCommandSetEnum.ObjectReference,
                        (int)JDWPObjectReferenceCommandEnum.GetValues);
                var messageWriter = getValuesCommand.DataWriter;

                messageWriter.WriteData(this.m_id);
                messageWriter.WriteData(1);             // fields cout
                messageWriter.WriteData(jdwpLengthField.ID);

                if (this.m_virtualMachine.ExecuteCommand(getValuesCommand, out JDWPReply getValuesReply))
                {
                    var messageReader = getValuesReply.DataReader;

                    if (messageReader.ReadData(out int type)
                        && messageReader.ReadData(out JDWPTag tag)
                        && messageReader.ReadData(out int value)
                        && tag == JDWPTag.INT)
                    {
                        this.m_nLength = value;
                        return true;
                    }
                }
            }

            return this.m_nLength.HasValue;
        }
    }
}
