namespace VelreNia.JDWP
{
    using VelreNia.Data;
    using VelreNia.Data.JDWP;

    /// <summary>
    /// PL/SQL NVARCHAR2 value whose type name gains its max length when it is known.
    /// </summary>
    internal class JDWPPlsqlNVarchar2Value : JDWPPlsqlValue
    {
        private int? m_nMaxLength;

        internal JDWPPlsqlNVarchar2Value(JDWPVirtualMachine virtualMachine, byte[] id) :
            base(virtualMachine, id, JDWPTypeEnum.NVARCHAR2)
        {
        }

        /// <summary>
        /// Returns true whenever the base name is available. The max length only decides whether a
        /// suffix is added.
        /// </summary>
        internal override bool GetTypeName(out string strTypeName)
        {
            var bRes = false;
            strTypeName = string.Empty;

            if (base.GetTypeName(out strTypeName))
            {
                if (this.InitMaxLengthField())
                {
                    // A null or non-positive max length keeps the plain name. A max length of 50
                    // appends "(50)".
                    if (this.m_nMaxLength > 0)
                    {
                        strTypeName = string.Format(
                            "{0}({1})", strTypeName, this.m_nMaxLength);
                    }
                }

                bRes = true;
            }

            return bRes;
        }

        /// <summary>
        /// Sends GetValues only while uncached. Only an INT-tagged reply is stored; anything else
        /// leaves the cache null and the call retryable.
        /// </summary>
        internal bool InitMaxLengthField()
        {
            if (!this.m_nMaxLength.HasValue &&
                this.GetJDWPType(out JDWPType jdwpType) &&
                jdwpType is JDWPPlsqlNVarchar2Type jdwpPlsqlNVarchar2Type &&
                jdwpPlsqlNVarchar2Type.MaxLengthField is JDWPField jdwpMaxLengthField)
            {
                var getValuesCommand = new JDWPCommand(
                        (int)JDWPCommandSetEnum.ObjectReference,
                        (int)JDWPObjectReferenceCommandEnum.GetValues);
                var messageWriter = getValuesCommand.DataWriter;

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
