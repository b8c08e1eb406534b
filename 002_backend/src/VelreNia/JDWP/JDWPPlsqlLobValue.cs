namespace VelreNia.JDWP
{
    using VelreNia.Data;
    using VelreNia.Data.JDWP;

    /// <summary>
    /// Shared base for PL/SQL LOB values. Each property of the remote LOB object is fetched lazily,
    /// one JDWP round trip per property, and cached in a nullable field. Null means the property
    /// has not been read yet.
    /// </summary>
    internal abstract class JDWPPlsqlLobValue : JDWPPlsqlValue
    {
        private bool? m_bIsOpen;

        private bool? m_bIsTemp;

        private int? m_nLength;

        private int? m_nChunkSize;

        private bool? m_bExists;

        internal JDWPPlsqlLobValue(JDWPVirtualMachine virtualMachine, byte[] id, JDWPTypeEnum typeEnum) :
            base(virtualMachine, id, typeEnum)
        {
        }

        /// <summary>
        /// Returns true once the open flag is cached. A failed command or a type without this field
        /// leaves the cache null, so the next call sends the request again.
        /// </summary>
        internal bool InitIsOpenField()
        {
            // The cache check comes first, so a value already read never costs another round trip.
            // The type must be a LOB type that exposes the field; otherwise nothing is sent.
            if (!this.m_bIsOpen.HasValue &&
                this.GetJDWPType(out JDWPType jdwpType) &&
                jdwpType is JDWPPlsqlLobType jdwpPlsqlLobType &&
                jdwpPlsqlLobType.IsOpenField is JDWPField jdwpIsOpenField)
            {
                var getValuesCommand = new JDWPCommand(
                        (int)JDWPCommandSetEnum.ObjectReference,
                        (int)JDWPObjectReferenceCommandEnum.GetValues);
                var messageWriter = getValuesCommand.DataWriter;

                // ObjectReference.GetValues expects, in this order, the object ID, the number of
                // fields, then that many field IDs.
                messageWriter.WriteData(this.m_id);
                messageWriter.WriteData(1);             // fields cout
                messageWriter.WriteData(jdwpIsOpenField.ID);

                if (this.m_virtualMachine.ExecuteCommand(getValuesCommand, out JDWPReply getValuesReply))
                {
                    var messageReader = getValuesReply.DataReader;

                    // The reply holds the value count followed by one tagged value. The count is
                    // read only to move past it.
                    if (messageReader.ReadData(out int type)
                        && messageReader.ReadData(out JDWPTag tag)
                        && messageReader.ReadData(out bool value))
                    {
                        this.m_bIsOpen = value;
                        return true;
                    }
                }
            }

            return this.m_bIsOpen.HasValue;
        }

        /// <summary>
        /// Same pattern as the open flag, for the temporary flag. Returns true only once the flag
        /// is cached.
        /// </summary>
        internal bool InitIsTempField()
        {
            if (!this.m_bIsTemp.HasValue &&
                this.GetJDWPType(out JDWPType jdwpType) &&
                jdwpType is JDWPPlsqlLobType jdwpPlsqlLobType &&
                jdwpPlsqlLobType.IsTempField is JDWPField jdwpIsTempField)
            {
                var getValuesCommand = new JDWPCommand(
                        (int)JDWPCommandSetEnum.ObjectReference,
                        (int)JDWPObjectReferenceCommandEnum.GetValues);
                var messageWriter = getValuesCommand.DataWriter;

                messageWriter.WriteData(this.m_id);
                messageWriter.WriteData(1);             // fields cout
                messageWriter.WriteData(jdwpIsTempField.ID);

                if (this.m_virtualMachine.ExecuteCommand(getValuesCommand, out JDWPReply getValuesReply))
                {
                    var messageReader = getValuesReply.DataReader;

                    if (messageReader.ReadData(out int type)
                        && messageReader.ReadData(out JDWPTag tag)
                        && messageReader.ReadData(out bool value))
                    {
                        this.m_bIsTemp = value;
                        return true;
                    }
                }
            }

            return this.m_bIsTemp.HasValue;
        }

        /// <summary>
        /// Reads the LOB length as an int. On failure the cache stays null, so a cached 0 is a real
        /// read value, not a missing one.
        /// </summary>
        internal bool InitLengthField()
        {
            if (!this.m_nLength.HasValue &&
                this.GetJDWPType(out JDWPType jdwpType) &&
                jdwpType is JDWPPlsqlLobType jdwpPlsqlLobType &&
                jdwpPlsqlLobType.LengthField is JDWPField jdwpLengthField)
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
                        && messageReader.ReadData(out int value))
                    {
                        this.m_nLength = value;
                        return true;
                    }
                }
            }

            return this.m_nLength.HasValue;
        }

        /// <summary>
        /// Same as the length reader, for the chunk size.
        /// </summary>
        internal bool InitChunkSizeField()
        {
            if (!this.m_nChunkSize.HasValue &&
                this.GetJDWPType(out JDWPType jdwpType) &&
                jdwpType is JDWPPlsqlLobType jdwpPlsqlLobType &&
                jdwpPlsqlLobType.ChunkSizeField is JDWPField jdwpChunkSizeField)
            {
                var getValuesCommand = new JDWPCommand(
                        (int)JDWPCommandSetEnum.ObjectReference,
                        (int)JDWPObjectReferenceCommandEnum.GetValues);
                var messageWriter = getValuesCommand.DataWriter;

                messageWriter.WriteData(this.m_id);
                messageWriter.WriteData(1);             // fields cout
                messageWriter.WriteData(jdwpChunkSizeField.ID);

                if (this.m_virtualMachine.ExecuteCommand(getValuesCommand, out JDWPReply getValuesReply))
                {
                    var messageReader = getValuesReply.DataReader;

                    if (messageReader.ReadData(out int type)
                        && messageReader.ReadData(out JDWPTag tag)
                        && messageReader.ReadData(out int value))
                    {
                        this.m_nChunkSize = value;
                        return true;
                    }
                }
            }

            return this.m_nChunkSize.HasValue;
        }

        /// <summary>
        /// Same as the open flag, for the exists flag. The cached value is reused on every later
        /// call.
        /// </summary>
        internal bool InitExistsField()
        {
            if (!this.m_bExists.HasValue &&
                this.GetJDWPType(out JDWPType jdwpType) &&
                jdwpType is JDWPPlsqlLobType jdwpPlsqlLobType &&
                jdwpPlsqlLobType.ExistsField is JDWPField jdwpExistsField)
            {
                var getValuesCommand = new JDWPCommand(
                        (int)JDWPCommandSetEnum.ObjectReference,
                        (int)JDWPObjectReferenceCommandEnum.GetValues);
                var messageWriter = getValuesCommand.DataWriter;

                messageWriter.WriteData(this.m_id);
                messageWriter.WriteData(1);             // fields cout
                messageWriter.WriteData(jdwpExistsField.ID);

                if (this.m_virtualMachine.ExecuteCommand(getValuesCommand, out JDWPReply getValuesReply))
                {
                    var messageReader = getValuesReply.DataReader;

                    if (messageReader.ReadData(out int type)
                        && messageReader.ReadData(out JDWPTag tag)
                        && messageReader.ReadData(out bool value))
                    {
                        this.m_bExists = value;
                        return true;
                    }
                }
            }

            return this.m_bExists.HasValue;
        }
    }
}
