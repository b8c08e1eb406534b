namespace VelreNia.JDWP
{
    using VelreNia.Data;
    using VelreNia.Data.JDWP;

    /// <summary>
    /// PL/SQL NUMBER value whose type name gains precision and scale when both are known.
    /// </summary>
    internal class JDWPPlsqlNumberValue : JDWPPlsqlValue
    {
        private int? m_nPrecision;

        private int? m_nScale;

        internal JDWPPlsqlNumberValue(JDWPVirtualMachine virtualMachine, byte[] id) :
            base(virtualMachine, id, JDWPTypeEnum.NUMBER)
        {
        }

        /// <summary>
        /// Returns true whenever the base name is available. The suffix depends on both fields
        /// having been read.
        /// </summary>
        internal override bool GetTypeName(out string strTypeName)
        {
            var bRes = false;
            strTypeName = string.Empty;

            if (base.GetTypeName(out strTypeName))
            {
                // Short-circuit: the scale is not requested when the precision cannot be read. The
                // suffix needs both, so neither value reaches the format as null.
                if (this.InitPrecisionField() && this.InitScaleField())
                {
                    // One positive field is enough. Precision 10 and scale 2 give "(10, 2)",
                    // precision 0 and scale 2 give "(0, 2)", and both zero keep the plain name.
                    if (this.m_nPrecision > 0 || this.m_nScale > 0)
                    {
                        strTypeName = string.Format(
                            "{0}({1}, {2})", strTypeName, this.m_nPrecision, this.m_nScale);
                    }
                }

                bRes = true;
            }

            return bRes;
        }

        internal bool InitPrecisionField()
        {
            // The precision is fetched once and cached. A failed command or a non-INT tag leaves
            // it null for a retry.
            if (!this.m_nPrecision.HasValue &&
                this.GetJDWPType(out JDWPType jdwpType) &&
                jdwpType is JDWPPlsqlNumberType jdwpPlsqlNumberType &&
                jdwpPlsqlNumberType.PrecisionField is JDWPField jdwpPrecisionField)
            {
                var getValuesCommand = new JDWPCommand(
                        (int)JDWPCommandSetEnum.ObjectReference,
                        (int)JDWPObjectReferenceCommandEnum.GetValues);
                var messageWriter = getValuesCommand.DataWriter;

                messageWriter.WriteData(this.m_id);
                messageWriter.WriteData(1);             // fields cout
                messageWriter.WriteData(jdwpPrecisionField.ID);

                if (this.m_virtualMachine.ExecuteCommand(getValuesCommand, out JDWPReply getValuesReply))
                {
                    var messageReader = getValuesReply.DataReader;

                    if (messageReader.ReadData(out int type)
                        && messageReader.ReadData(out JDWPTag tag)
                        && messageReader.ReadData(out int value)
                        && tag == JDWPTag.INT)
                    {
                        this.m_nPrecision = value;
                        return true;
                    }
                }
            }

            return this.m_nPrecision.HasValue;
        }

        internal bool InitScaleField()
        {
            // Same as the precision, for the scale field.
            if (!this.m_nScale.HasValue &&
                this.GetJDWPType(out JDWPType jdwpType) &&
                jdwpType is JDWPPlsqlNumberType jdwpPlsqlNumberType &&
                jdwpPlsqlNumberType.ScaleField is JDWPField jdwpScaleField)
            {
                var getValuesCommand = new JDWPCommand(
                        (int)JDWPCommandSetEnum.ObjectReference,
                        (int)JDWPObjectReferenceCommandEnum.GetValues);
                var messageWriter = getValuesCommand.DataWriter;

                messageWriter.WriteData(this.m_id);
                messageWriter.WriteData(1);             // fields cout
                messageWriter.WriteData(jdwpScaleField.ID);

                if (this.m_virtualMachine.ExecuteCommand(getValuesCommand, out JDWPReply getValuesReply))
                {
                    var messageReader = getValuesReply.DataReader;

                    if (messageReader.ReadData(out int type)
                        && messageReader.ReadData(out JDWPTag tag)
                        && messageReader.ReadData(out int value)
                        && tag == JDWPTag.INT)
                    {
                        this.m_nScale = value;
                        return true;
                    }
                }
            }

            return this.m_nScale.HasValue;
        }
    }
}
