/*
 * Defines wrapper types for built-in scalar and lob kinds, each tied to a fixed signature string
 * and a JDWPTypeEnum value. A concrete type can only be built through its static Create, which
 * runs the private constructor and then returns the result of Initialize. The InitializeType
 * overrides form a chain: each one calls its base first, JDWPPlsqlType looks up _value and
 * _canBeNull in m_lstFields, and a subclass then scans the same list again for its own descriptor
 * fields such as length, precision or scale. Names are matched ordinally and case-insensitively,
 * and a field that is not found stays null.
 */
using System;

namespace VelreNia.JDWP
{
    /// <summary>
    /// Lob wrapper for the BFILE signature; it declares no fields of its own, so its initialization
    /// is the JDWPPlsqlLobType lookup of the shared lob descriptor fields.
    /// </summary>
    internal class JDWPPlsqlBFileType : JDWPPlsqlLobType
    {
        private JDWPPlsqlBFileType(JDWPVirtualMachine virtualMachine, JDWPTypeTag typeTag, byte[] id, JDWPClassStatus status) :
                                      base(virtualMachine, typeTag, id, "L$Oracle/Builtin/BFILE;", status, JDWPTypeEnum.BFILE)
        {
        }

        /// <summary>
        /// The out parameter is assigned before Initialize runs, so a caller gets the instance even
        /// when the returned flag is false and has to test that flag before using it.
        /// </summary>
        internal static bool Create(JDWPVirtualMachine virtualMachine, JDWPTypeTag typeTag, byte[] id, JDWPClassStatus status, out JDWPPlsqlBFileType type)
        {
            type = new JDWPPlsqlBFileType(virtualMachine, typeTag, id, status);
            return type.Initialize();
        }
    }

    /// <summary>
    /// Scalar wrapper for the BINARY_DOUBLE signature with no extra fields; whether it initializes
    /// depends only on JDWPPlsqlType finding _value and _canBeNull.
    /// </summary>
    internal class JDWPPlsqlBinaryDoubleType : JDWPPlsqlType
    {
        private JDWPPlsqlBinaryDoubleType(JDWPVirtualMachine virtualMachine, JDWPTypeTag typeTag, byte[] id, JDWPClassStatus status) :
                                            base(virtualMachine, typeTag, id, "L$Oracle/Builtin/BINARY_DOUBLE;", status, JDWPTypeEnum.BINARY_DOUBLE)
        {
        }

        /// <summary>
        /// Returns the Initialize result; type is set even on false, so the flag, not a null check,
        /// tells whether the instance is usable.
        /// </summary>
        internal static bool Create(JDWPVirtualMachine virtualMachine, JDWPTypeTag typeTag, byte[] id, JDWPClassStatus status, out JDWPPlsqlBinaryDoubleType type)
        {
            type = new JDWPPlsqlBinaryDoubleType(virtualMachine, typeTag, id, status);
            return type.Initialize();
        }
    }

    /// <summary>
    /// Scalar wrapper for the BINARY_FLOAT signature; like the double type it relies entirely on
    /// the inherited _value and _canBeNull lookup.
    /// </summary>
    internal class JDWPPlsqlBinaryFloatType : JDWPPlsqlType
    {
        private JDWPPlsqlBinaryFloatType(JDWPVirtualMachine virtualMachine, JDWPTypeTag typeTag, byte[] id, JDWPClassStatus status) :
                                            base(virtualMachine, typeTag, id, "L$Oracle/Builtin/BINARY_FLOAT;", status, JDWPTypeEnum.BINARY_FLOAT)
        {
        }

        /// <summary>
        /// Same contract as the other factories: construct, then report whether Initialize
        /// succeeded, with type assigned in both cases.
        /// </summary>
        internal static bool Create(JDWPVirtualMachine virtualMachine, JDWPTypeTag typeTag, byte[] id, JDWPClassStatus status, out JDWPPlsqlBinaryFloatType type)
        {
            type = new JDWPPlsqlBinaryFloatType(virtualMachine, typeTag, id, status);
            return type.Initialize();
        }
    }

    /// <summary>
    /// Lob wrapper for the BLOB signature; its descriptor fields come from JDWPPlsqlLobType and
    /// none are required.
    /// </summary>
    internal class JDWPPlsqlBlobType : JDWPPlsqlLobType
    {
        private JDWPPlsqlBlobType(JDWPVirtualMachine virtualMachine, JDWPTypeTag typeTag, byte[] id, JDWPClassStatus status) :
                                     base(virtualMachine, typeTag, id, "L$Oracle/Builtin/BLOB;", status, JDWPTypeEnum.BLOB)
        {
        }

        /// <summary>
        /// Type is handed out even when initialization reports false.
        /// </summary>
        internal static bool Create(JDWPVirtualMachine virtualMachine, JDWPTypeTag typeTag, byte[] id, JDWPClassStatus status, out JDWPPlsqlBlobType type)
        {
            type = new JDWPPlsqlBlobType(virtualMachine, typeTag, id, status);
            return type.Initialize();
        }
    }

    /// <summary>
    /// Scalar wrapper for the BOOLEAN signature with no fields beyond _value and _canBeNull.
    /// </summary>
    internal class JDWPPlsqlBooleanType : JDWPPlsqlType
    {
        private JDWPPlsqlBooleanType(JDWPVirtualMachine virtualMachine, JDWPTypeTag typeTag, byte[] id, JDWPClassStatus status) :
                                       base(virtualMachine, typeTag, id, "L$Oracle/Builtin/BOOLEAN;", status, JDWPTypeEnum.BOOLEAN)
        {
        }

        internal static bool Create(JDWPVirtualMachine virtualMachine, JDWPTypeTag typeTag, byte[] id, JDWPClassStatus status, out JDWPPlsqlBooleanType type)
        {
            type = new JDWPPlsqlBooleanType(virtualMachine, typeTag, id, status);
            return type.Initialize();
        }
    }

    /// <summary>
    /// Fixed-length character wrapper that also needs a _length field, reachable through
    /// LengthField after a successful Create.
    /// </summary>
    internal class JDWPPlsqlCharType : JDWPPlsqlType
    {
        /// <summary>
        /// Null until InitializeType finds the _length field; a failed initialization leaves it
        /// null.
        /// </summary>
        private JDWPField m_lengthField;

        internal JDWPField LengthField
        {
            get { return m_lengthField; }
        }

        private JDWPPlsqlCharType(JDWPVirtualMachine virtualMachine, JDWPTypeTag typeTag, byte[] id, JDWPClassStatus status) :
                                    base(virtualMachine, typeTag, id, "L$Oracle/Builtin/CHAR;", status, JDWPTypeEnum.CHAR)
        {
        }

        internal static bool Create(JDWPVirtualMachine virtualMachine, JDWPTypeTag typeTag, byte[] id, JDWPClassStatus status, out JDWPPlsqlCharType type)
        {
            type = new JDWPPlsqlCharType(virtualMachine, typeTag, id, status);
            return type.Initialize();
        }

        /// <summary>
        /// Returns true only when the base chain succeeds and a field named _length exists. If the
        /// base fails, the loop is skipped and LengthField stays null; otherwise the first matching
        /// field wins because the loop breaks on it.
        /// </summary>
        protected override bool InitializeType()
        {
            bool bFound = false;
            if (base.InitializeType())
            {
                foreach (JDWPField field in m_lstFields)
                {
                    if (field.Name.Equals("_length", StringComparison.OrdinalIgnoreCase))
                    {
                        m_lengthField = field;
                        bFound = true;
                        break;
                    }
                }
            }

            return bFound;
        }
    }

    /// <summary>
    /// Lob wrapper for the CLOB signature; it inherits the optional lob descriptor lookup
    /// unchanged.
    /// </summary>
    internal class JDWPPlsqlClobType : JDWPPlsqlLobType
    {
        private JDWPPlsqlClobType(JDWPVirtualMachine virtualMachine, JDWPTypeTag typeTag, byte[] id, JDWPClassStatus status) :
                                     base(virtualMachine, typeTag, id, "L$Oracle/Builtin/CLOB;", status, JDWPTypeEnum.CLOB)
        {
        }

        /// <summary>
        /// Type is set before Initialize, so check the returned flag.
        /// </summary>
        internal static bool Create(JDWPVirtualMachine virtualMachine, JDWPTypeTag typeTag, byte[] id, JDWPClassStatus status, out JDWPPlsqlClobType type)
        {
            type = new JDWPPlsqlClobType(virtualMachine, typeTag, id, status);
            return type.Initialize();
        }
    }

    /// <summary>
    /// Scalar wrapper for the DATE signature; no descriptor fields beyond the inherited pair are
    /// looked up.
    /// </summary>
    internal class JDWPPlsqlDateType : JDWPPlsqlType
    {
        private JDWPPlsqlDateType(JDWPVirtualMachine virtualMachine, JDWPTypeTag typeTag, byte[] id, JDWPClassStatus status) :
                                    base(virtualMachine, typeTag, id, "L$Oracle/Builtin/DATE;", status, JDWPTypeEnum.DATE)
        {
        }

        internal static bool Create(JDWPVirtualMachine virtualMachine, JDWPTypeTag typeTag, byte[] id, JDWPClassStatus status, out JDWPPlsqlDateType type)
        {
            type = new JDWPPlsqlDateType(virtualMachine, typeTag, id, status);
            return type.Initialize();
        }
    }

    /// <summary>
    /// Wrapper for the FLOAT signature that additionally requires a _binaryPrecision field.
    /// </summary>
    internal class JDWPPlsqlFloatType : JDWPPlsqlType
    {
        private JDWPField m_binaryPrecisionField;

        internal JDWPField BinaryPrecisionField
        {
            get { return m_binaryPrecisionField; }
        }

        private JDWPPlsqlFloatType(JDWPVirtualMachine virtualMachine, JDWPTypeTag typeTag, byte[] id, JDWPClassStatus status) :
                                     base(virtualMachine, typeTag, id, "L$Oracle/Builtin/FLOAT;", status, JDWPTypeEnum.FLOAT)
        {
        }

        internal static bool Create(JDWPVirtualMachine virtualMachine, JDWPTypeTag typeTag, byte[] id, JDWPClassStatus status, out JDWPPlsqlFloatType type)
        {
            type = new JDWPPlsqlFloatType(virtualMachine, typeTag, id, status);
            return type.Initialize();
        }

        /// <summary>
        /// The base chain must succeed first, so _value and _canBeNull are already known before
        /// this scan starts over at the first field. Example: with fields _value, _canBeNull,
        /// _binaryPrecision the loop stops on the third field and returns true; without
        /// _binaryPrecision it scans every field and returns false.
        /// </summary>
        protected override bool InitializeType()
        {
            bool bFound = false;
            if (base.InitializeType())
            {
                foreach (JDWPField field in m_lstFields)
                {
                    if (field.Name.Equals("_binaryPrecision", StringComparison.OrdinalIgnoreCase))
                    {
                        m_binaryPrecisionField = field;
                        bFound = true;
                        break;
                    }
                }
            }

            return bFound;
        }
    }

    /// <summary>
    /// Wrapper for the INTERVAL_DAY_TO_SECOND signature; it requires both a days precision and a
    /// seconds precision field.
    /// </summary>
    internal class JDWPPlsqlIntervalDSType : JDWPPlsqlType
    {
        private JDWPField m_daysPrecisionField;
        private JDWPField m_secondsPrecisionField;

        internal JDWPField DaysPrecisionField
        {
            get { return m_daysPrecisionField; }
        }

        internal JDWPField SecondsPrecisionField
        {
            get { return m_secondsPrecisionField; }
        }

        private JDWPPlsqlIntervalDSType(JDWPVirtualMachine virtualMachine, JDWPTypeTag typeTag, byte[] id, JDWPClassStatus status) :
                                       base(virtualMachine, typeTag, id, "L$Oracle/Builtin/INTERVAL_DAY_TO_SECOND;", status, JDWPTypeEnum.INTERVALDS)
        {
        }

        internal static bool Create(JDWPVirtualMachine virtualMachine, JDWPTypeTag typeTag, byte[] id, JDWPClassStatus status, out JDWPPlsqlIntervalDSType type)
        {
            type = new JDWPPlsqlIntervalDSType(virtualMachine, typeTag, id, status);
            return type.Initialize();
        }

        /// <summary>
        /// Each field is tested against both names and the pair check runs after every field, so
        /// their order does not matter. Example: for _value, _secondsPrecision, _canBeNull,
        /// _daysPrecision the seconds field is set on the second pass, the loop continues, days is
        /// set on the fourth and the method returns true. A list lacking either name runs to the
        /// end and returns false.
        /// </summary>
        protected override bool InitializeType()
        {
            bool bFound = false;
            if (base.InitializeType())
            {
                foreach (JDWPField field in m_lstFields)
                {
                    if (field.Name.Equals("_daysPrecision", StringComparison.OrdinalIgnoreCase))
                    {
                        m_daysPrecisionField = field;
                    }
                    else if (field.Name.Equals("_secondsPrecision", StringComparison.OrdinalIgnoreCase))
                    {
                        m_secondsPrecisionField = field;
                    }

                    if (m_daysPrecisionField != null &&
                        m_secondsPrecisionField != null)
                    {
                        bFound = true;
                        break;
                    }
                }
            }

            return bFound;
        }
    }

    /// <summary>
    /// Wrapper for the INTERVAL_YEAR_TO_MONTH signature that requires a _yearsPrecision field.
    /// </summary>
    internal class JDWPPlsqlIntervalYMType : JDWPPlsqlType
    {
        private JDWPField m_yearsPrecisionField;

        internal JDWPField YearsPrecisionField
        {
            get { return m_yearsPrecisionField; }
        }

        private JDWPPlsqlIntervalYMType(JDWPVirtualMachine virtualMachine, JDWPTypeTag typeTag, byte[] id, JDWPClassStatus status) :
                                       base(virtualMachine, typeTag, id, "L$Oracle/Builtin/INTERVAL_YEAR_TO_MONTH;", status, JDWPTypeEnum.INTERVALYM)
        {
        }

        internal static bool Create(JDWPVirtualMachine virtualMachine, JDWPTypeTag typeTag, byte[] id, JDWPClassStatus status, out JDWPPlsqlIntervalYMType type)
        {
            type = new JDWPPlsqlIntervalYMType(virtualMachine, typeTag, id, status);
            return type.Initialize();
        }

        /// <summary>
        /// Succeeds only if the base chain succeeds and _yearsPrecision is present; the first match
        /// is kept and ends the loop.
        /// </summary>
        protected override bool InitializeType()
        {
            bool bFound = false;
            if (base.InitializeType())
            {
                foreach (JDWPField field in m_lstFields)
                {
                    if (field.Name.Equals("_yearsPrecision", StringComparison.OrdinalIgnoreCase))
                    {
                        m_yearsPrecisionField = field;
                        bFound = true;
                        break;
                    }
                }
            }

            return bFound;
        }
    }

    /// <summary>
    /// Shared base of the four lob wrappers. It gathers five descriptor fields, while the concrete
    /// subclass constructors supply the signature and JDWPTypeEnum value.
    /// </summary>
    internal abstract class JDWPPlsqlLobType : JDWPPlsqlType
    {
        /// <summary>
        /// These five stay null for any name the lob type does not declare, so every user of the
        /// matching property has to allow for null.
        /// </summary>
        private JDWPField m_isOpenField;
        private JDWPField m_isTempField;
        private JDWPField m_lengthField;
        private JDWPField m_chunkSizeField;
        private JDWPField m_existsField;

        internal JDWPField IsOpenField
        {
            get { return m_isOpenField; }
        }

        internal JDWPField IsTempField
        {
            get { return m_isTempField; }
        }

        internal JDWPField LengthField
        {
            get { return m_lengthField; }
        }

        internal JDWPField ChunkSizeField
        {
            get { return m_chunkSizeField; }
        }

        internal JDWPField ExistsField
        {
            get { return m_existsField; }
        }

        /// <summary>
        /// Protected so that only the lob subclasses can pass their own signature and enum value
        /// through to JDWPPlsqlType.
        /// </summary>
        protected JDWPPlsqlLobType(JDWPVirtualMachine virtualMachine, JDWPTypeTag typeTag, byte[] id, string plsqlSignature, JDWPClassStatus status, JDWPTypeEnum typeEnum) :
                                    base(virtualMachine, typeTag, id, plsqlSignature, status, typeEnum)
        {
        }

        /// <summary>
        /// Unlike the other overrides, this one keeps no found flag and requires none of the five
        /// fields. The loop never breaks, so it looks at every field, and a later field with a
        /// repeated name replaces the earlier one.
        /// </summary>
        protected override bool InitializeType()
        {
            if (base.InitializeType())
            {
                foreach (JDWPField field in m_lstFields)
                {
                    if (field.Name.Equals("_isOpen", StringComparison.OrdinalIgnoreCase))
                    {
                        m_isOpenField = field;
                    }
                    else if (field.Name.Equals("_isTemp", StringComparison.OrdinalIgnoreCase))
                    {
                        m_isTempField = field;
                    }
                    else if (field.Name.Equals("_length", StringComparison.OrdinalIgnoreCase))
                    {
                        m_lengthField = field;
                    }
                    else if (field.Name.Equals("_chunkSize", StringComparison.OrdinalIgnoreCase))
                    {
                        m_chunkSizeField = field;
                    }
                    else if (field.Name.Equals("_exists", StringComparison.OrdinalIgnoreCase))
                    {
                        m_existsField = field;
                    }
                }

            }

            return true;
        }
    }

    /// <summary>
    /// Wrapper for the LONGRAW signature that requires a _maxLength field.
    /// </summary>
    internal class JDWPPlsqlLongRawType : JDWPPlsqlType
    {
        private JDWPField m_maxLengthField;

        internal JDWPField MaxLengthField
        {
            get { return m_maxLengthField; }
        }

        private JDWPPlsqlLongRawType(JDWPVirtualMachine virtualMachine, JDWPTypeTag typeTag, byte[] id, JDWPClassStatus status) :
                                       base(virtualMachine, typeTag, id, "L$Oracle/Builtin/LONGRAW;", status, JDWPTypeEnum.LONGRAW)
        {
        }

        internal static bool Create(JDWPVirtualMachine virtualMachine, JDWPTypeTag typeTag, byte[] id, JDWPClassStatus status, out JDWPPlsqlLongRawType type)
        {
            type = new JDWPPlsqlLongRawType(virtualMachine, typeTag, id, status);
            return type.Initialize();
        }

        /// <summary>
        /// True only after the base chain succeeds and a _maxLength field is found; the first match
        /// ends the scan.
        /// </summary>
        protected override bool InitializeType()
        {
            bool bFound = false;
            if (base.InitializeType())
            {
                foreach (JDWPField field in m_lstFields)
                {
                    if (field.Name.Equals("_maxLength", StringComparison.OrdinalIgnoreCase))
                    {
                        m_maxLengthField = field;
                        bFound = true;
                        break;
                    }
                }
            }

            return bFound;
        }
    }

    /// <summary>
    /// Wrapper for the LONG signature; like the raw kinds it needs _maxLength in addition to the
    /// inherited pair.
    /// </summary>
    internal class JDWPPlsqlLongType : JDWPPlsqlType
    {
        private JDWPField m_maxLengthField;

        internal JDWPField MaxLengthField
        {
            get { return m_maxLengthField; }
        }

        private JDWPPlsqlLongType(JDWPVirtualMachine virtualMachine, JDWPTypeTag typeTag, byte[] id, JDWPClassStatus status) :
                                    base(virtualMachine, typeTag, id, "L$Oracle/Builtin/LONG;", status, JDWPTypeEnum.LONG)
        {
        }

        internal static bool Create(JDWPVirtualMachine virtualMachine, JDWPTypeTag typeTag, byte[] id, JDWPClassStatus status, out JDWPPlsqlLongType type)
        {
            type = new JDWPPlsqlLongType(virtualMachine, typeTag, id, status);
            return type.Initialize();
        }

        /// <summary>
        /// If the base chain fails, MaxLengthField stays null and false is returned without
        /// scanning.
        /// </summary>
        protected override bool InitializeType()
        {
            bool bFound = false;
            if (base.InitializeType())
            {
                foreach (JDWPField field in m_lstFields)
                {
                    if (field.Name.Equals("_maxLength", StringComparison.OrdinalIgnoreCase))
                    {
                        m_maxLengthField = field;
                        bFound = true;
                        break;
                    }
                }
            }

            return bFound;
        }
    }

    /// <summary>
    /// Wrapper for the MLSLABEL signature that requires a _maxLength field.
    /// </summary>
    internal class JDWPPlsqlMLSLabelType : JDWPPlsqlType
    {
        private JDWPField m_maxLengthField;

        internal JDWPField MaxLengthField
        {
            get { return m_maxLengthField; }
        }

        private JDWPPlsqlMLSLabelType(JDWPVirtualMachine virtualMachine, JDWPTypeTag typeTag, byte[] id, JDWPClassStatus status) :
                                       base(virtualMachine, typeTag, id, "L$Oracle/Builtin/MLSLABEL;", status, JDWPTypeEnum.MLSLABEL)
        {
        }

        internal static bool Create(JDWPVirtualMachine virtualMachine, JDWPTypeTag typeTag, byte[] id, JDWPClassStatus status, out JDWPPlsqlMLSLabelType type)
        {
            type = new JDWPPlsqlMLSLabelType(virtualMachine, typeTag, id, status);
            return type.Initialize();
        }

        /// <summary>
        /// Same single-field rule as the other length-limited types: base success plus a _maxLength
        /// field, first match kept.
        /// </summary>
        protected override bool InitializeType()
        {
            bool bFound = false;
            if (base.InitializeType())
            {
                foreach (JDWPField field in m_lstFields)
                {
                    if (field.Name.Equals("_maxLength", StringComparison.OrdinalIgnoreCase))
                    {
                        m_maxLengthField = field;
                        bFound = true;
                        break;
                    }
                }
            }

            return bFound;
        }
    }

    /// <summary>
    /// National fixed-length character wrapper; mirrors the CHAR type and requires a _length field.
    /// </summary>
    internal class JDWPPlsqlNCharType : JDWPPlsqlType
    {
        private JDWPField m_lengthField;

        internal JDWPField LengthField
        {
            get { return m_lengthField; }
        }

        private JDWPPlsqlNCharType(JDWPVirtualMachine virtualMachine, JDWPTypeTag typeTag, byte[] id, JDWPClassStatus status) :
                                    base(virtualMachine, typeTag, id, "L$Oracle/Builtin/NCHAR;", status, JDWPTypeEnum.NCHAR)
        {
        }

        internal static bool Create(JDWPVirtualMachine virtualMachine, JDWPTypeTag typeTag, byte[] id, JDWPClassStatus status, out JDWPPlsqlNCharType type)
        {
            type = new JDWPPlsqlNCharType(virtualMachine, typeTag, id, status);
            return type.Initialize();
        }

        /// <summary>
        /// Returns false when the base chain fails or no field named _length exists, leaving
        /// LengthField null.
        /// </summary>
        protected override bool InitializeType()
        {
            bool bFound = false;
            if (base.InitializeType())
            {
                foreach (JDWPField field in m_lstFields)
                {
                    if (field.Name.Equals("_length", StringComparison.OrdinalIgnoreCase))
                    {
                        m_lengthField = field;
                        bFound = true;
                        break;
                    }
                }
            }

            return bFound;
        }
    }

    /// <summary>
    /// Lob wrapper for the NCLOB signature; the shared lob lookup does all of its initialization.
    /// </summary>
    internal class JDWPPlsqlNClobType : JDWPPlsqlLobType
    {
        private JDWPPlsqlNClobType(JDWPVirtualMachine virtualMachine, JDWPTypeTag typeTag, byte[] id, JDWPClassStatus status) :
                                       base(virtualMachine, typeTag, id, "L$Oracle/Builtin/NCLOB;", status, JDWPTypeEnum.NCLOB)
        {
        }

        /// <summary>
        /// The out value is assigned whether or not Initialize succeeds.
        /// </summary>
        internal static bool Create(JDWPVirtualMachine virtualMachine, JDWPTypeTag typeTag, byte[] id, JDWPClassStatus status, out JDWPPlsqlNClobType type)
        {
            type = new JDWPPlsqlNClobType(virtualMachine, typeTag, id, status);
            return type.Initialize();
        }
    }

    /// <summary>
    /// Wrapper for the NUMBER signature that requires both a _scale and a _precision field.
    /// </summary>
    internal class JDWPPlsqlNumberType : JDWPPlsqlType
    {
        private JDWPField m_scaleField;
        private JDWPField m_precisionField;

        internal JDWPField PrecisionField
        {
            get { return m_precisionField; }
        }

        internal JDWPField ScaleField
        {
            get { return m_scaleField; }
        }

        private JDWPPlsqlNumberType(JDWPVirtualMachine virtualMachine, JDWPTypeTag typeTag, byte[] id, JDWPClassStatus status) :
                                        base(virtualMachine, typeTag, id, "L$Oracle/Builtin/NUMBER;", status, JDWPTypeEnum.NUMBER)
        {
        }

        internal static bool Create(JDWPVirtualMachine virtualMachine, JDWPTypeTag typeTag, byte[] id, JDWPClassStatus status, out JDWPPlsqlNumberType type)
        {
            type = new JDWPPlsqlNumberType(virtualMachine, typeTag, id, status);
            return type.Initialize();
        }

        /// <summary>
        /// Both names are checked on every field and the loop ends once both are set. Example: with
        /// _value, _canBeNull, _precision, _scale the third field sets precision, the fourth sets
        /// scale, and true is returned. Until both are found a repeated name is assigned again, so
        /// a second _scale before any _precision replaces the first.
        /// </summary>
        protected override bool InitializeType()
        {
            bool bFound = false;
            if (base.InitializeType())
            {
                foreach (JDWPField field in m_lstFields)
                {
                    if (field.Name.Equals("_scale", StringComparison.OrdinalIgnoreCase))
                    {
                        m_scaleField = field;
                    }
                    else if (field.Name.Equals("_precision", StringComparison.OrdinalIgnoreCase))
                    {
                        m_precisionField = field;
                    }

                    if (m_scaleField != null &&
                        m_precisionField != null)
                    {
                        bFound = true;
                        break;
                    }
                }
            }

            return bFound;
        }
    }

    /// <summary>
    /// Wrapper for the NVARCHAR2 signature that requires a _maxLength field.
    /// </summary>
    internal class JDWPPlsqlNVarchar2Type : JDWPPlsqlType
    {
        private JDWPField m_maxLengthField;

        internal JDWPField MaxLengthField
        {
            get { return m_maxLengthField; }
        }

        private JDWPPlsqlNVarchar2Type(JDWPVirtualMachine virtualMachine, JDWPTypeTag typeTag, byte[] id, JDWPClassStatus status) :
                                        base(virtualMachine, typeTag, id, "L$Oracle/Builtin/NVARCHAR2;", status, JDWPTypeEnum.NVARCHAR2)
        {
        }

        /// <summary>
        /// Same factory contract, though here the out parameter is named nVarchar2Type; it is set
        /// even when the result is false.
        /// </summary>
        internal static bool Create(JDWPVirtualMachine virtualMachine, JDWPTypeTag typeTag, byte[] id, JDWPClassStatus status, out JDWPPlsqlNVarchar2Type nVarchar2Type)
        {
            nVarchar2Type = new JDWPPlsqlNVarchar2Type(virtualMachine, typeTag, id, status);
            return nVarchar2Type.Initialize();
        }

        /// <summary>
        /// Succeeds only when the base chain succeeds and _maxLength is present; the first match is
        /// kept.
        /// </summary>
        protected override bool InitializeType()
        {
            bool bFound = false;
            if (base.InitializeType())
            {
                foreach (JDWPField field in m_lstFields)
                {
                    if (field.Name.Equals("_maxLength", StringComparison.OrdinalIgnoreCase))
                    {
                        m_maxLengthField = field;
                        bFound = true;
                        break;
                    }
                }
            }

            return bFound;
        }
    }

    /// <summary>
    /// Wrapper for the PLS_INTEGER signature that requires both a _minValue and a _maxValue field.
    /// </summary>
    internal class JDWPPlsqlPlsIntegerType : JDWPPlsqlType
    {
        private JDWPField m_minValueField;
        private JDWPField m_maxValueField;

        internal JDWPField MinValueField
        {
            get { return m_minValueField; }
        }

        internal JDWPField MaxValueField
        {
            get { return m_maxValueField; }
        }

        private JDWPPlsqlPlsIntegerType(JDWPVirtualMachine virtualMachine, JDWPTypeTag typeTag, byte[] id, JDWPClassStatus status) :
                                       base(virtualMachine, typeTag, id, "L$Oracle/Builtin/PLS_INTEGER;", status, JDWPTypeEnum.PLSINTEGER)
        {
        }

        internal static bool Create(JDWPVirtualMachine virtualMachine, JDWPTypeTag typeTag, byte[] id, JDWPClassStatus status, out JDWPPlsqlPlsIntegerType type)
        {
            type = new JDWPPlsqlPlsIntegerType(virtualMachine, typeTag, id, status);
            return type.Initialize();
        }

        /// <summary>
        /// Works like the NUMBER lookup: the pair check after every field ends the loop as soon as
        /// both bounds are set, in either order. Missing either one returns false after a full
        /// scan.
        /// </summary>
        protected override bool InitializeType()
        {
            bool bFound = false;
            if (base.InitializeType())
            {
                foreach (JDWPField field in m_lstFields)
                {
                    if (field.Name.Equals("_minValue", StringComparison.OrdinalIgnoreCase))
                    {
                        m_minValueField = field;
                    }
                    else if (field.Name.Equals("_maxValue", StringComparison.OrdinalIgnoreCase))
                    {
                        m_maxValueField = field;
                    }

                    if (m_minValueField != null &&
                        m_maxValueField != null)
                    {
                        bFound = true;
                        break;
                    }
                }
            }

            return bFound;
        }
    }

    /// <summary>
    /// Wrapper for the RAW signature that requires a _maxLength field.
    /// </summary>
    internal class JDWPPlsqlRawType : JDWPPlsqlType
    {
        private JDWPField m_maxLengthField;

        internal JDWPField MaxLengthField
        {
            get { return m_maxLengthField; }
        }

        private JDWPPlsqlRawType(JDWPVirtualMachine virtualMachine, JDWPTypeTag typeTag, byte[] id, JDWPClassStatus status) :
                                    base(virtualMachine, typeTag, id, "L$Oracle/Builtin/RAW;", status, JDWPTypeEnum.RAW)
        {
        }

        internal static bool Create(JDWPVirtualMachine virtualMachine, JDWPTypeTag typeTag, byte[] id, JDWPClassStatus status, out JDWPPlsqlRawType type)
        {
            type = new JDWPPlsqlRawType(virtualMachine, typeTag, id, status);
            return type.Initialize();
        }

        /// <summary>
        /// The scan restarts at the first field, so it also passes over _value and _canBeNull; only
        /// _maxLength changes the result.
        /// </summary>
        protected override bool InitializeType()
        {
            bool bFound = false;
            if (base.InitializeType())
            {
                foreach (JDWPField field in m_lstFields)
                {
                    if (field.Name.Equals("_maxLength", StringComparison.OrdinalIgnoreCase))
                    {
                        m_maxLengthField = field;
                        bFound = true;
                        break;
                    }
                }
            }

            return bFound;
        }
    }

    /// <summary>
    /// Wrapper for the ROWID signature that requires a _maxLength field.
    /// </summary>
    internal class JDWPPlsqlRowidType : JDWPPlsqlType
    {
        private JDWPField m_maxLengthField;

        internal JDWPField MaxLengthField
        {
            get { return m_maxLengthField; }
        }

        private JDWPPlsqlRowidType(JDWPVirtualMachine virtualMachine, JDWPTypeTag typeTag, byte[] id, JDWPClassStatus status) :
                                    base(virtualMachine, typeTag, id, "L$Oracle/Builtin/ROWID;", status, JDWPTypeEnum.ROWID)
        {
        }

        internal static bool Create(JDWPVirtualMachine virtualMachine, JDWPTypeTag typeTag, byte[] id, JDWPClassStatus status, out JDWPPlsqlRowidType type)
        {
            type = new JDWPPlsqlRowidType(virtualMachine, typeTag, id, status);
            return type.Initialize();
        }

        /// <summary>
        /// Returns false and leaves MaxLengthField null when the base chain fails or no _maxLength
        /// field exists.
        /// </summary>
        protected override bool InitializeType()
        {
            bool bFound = false;
            if (base.InitializeType())
            {
                foreach (JDWPField field in m_lstFields)
                {
                    if (field.Name.Equals("_maxLength", StringComparison.OrdinalIgnoreCase))
                    {
                        m_maxLengthField = field;
                        bFound = true;
                        break;
                    }
                }
            }

            return bFound;
        }
    }

    /// <summary>
    /// Wrapper for the TIMESTAMP_WITH_LOCAL_TIMEZONE signature that requires a _secondsPrecision
    /// field.
    /// </summary>
    internal class JDWPPlsqlTimeStampLTZType : JDWPPlsqlType
    {
        private JDWPField m_secondsPrecisionField;

        internal JDWPField SecondsPrecisionField
        {
            get { return m_secondsPrecisionField; }
        }

        private JDWPPlsqlTimeStampLTZType(JDWPVirtualMachine virtualMachine, JDWPTypeTag typeTag, byte[] id, JDWPClassStatus status) :
                                              base(virtualMachine, typeTag, id, "L$Oracle/Builtin/TIMESTAMP_WITH_LOCAL_TIMEZONE;", status, JDWPTypeEnum.TIMESTAMPLTZ)
        {
        }

        internal static bool Create(JDWPVirtualMachine virtualMachine, JDWPTypeTag typeTag, byte[] id, JDWPClassStatus status, out JDWPPlsqlTimeStampLTZType type)
        {
            type = new JDWPPlsqlTimeStampLTZType(virtualMachine, typeTag, id, status);
            return type.Initialize();
        }

        /// <summary>
        /// True only when the base chain succeeds and a _secondsPrecision field is present; the
        /// first match ends the loop.
        /// </summary>
        protected override bool InitializeType()
        {
            bool bFound = false;
            if (base.InitializeType())
            {
                foreach (JDWPField field in m_lstFields)
                {
                    if (field.Name.Equals("_secondsPrecision", StringComparison.OrdinalIgnoreCase))
                    {
                        m_secondsPrecisionField = field;
                        bFound = true;
                        break;
                    }
                }
            }

            return bFound;
        }
    }

    /// <summary>
    /// Wrapper for the plain TIMESTAMP signature; it shares the seconds precision rule of the two
    /// zoned variants.
    /// </summary>
    internal class JDWPPlsqlTimeStampType : JDWPPlsqlType
    {
        private JDWPField m_secondsPrecisionField;

        internal JDWPField SecondsPrecisionField
        {
            get { return m_secondsPrecisionField; }
        }

        private JDWPPlsqlTimeStampType(JDWPVirtualMachine virtualMachine, JDWPTypeTag typeTag, byte[] id, JDWPClassStatus status) :
                                        base(virtualMachine, typeTag, id, "L$Oracle/Builtin/TIMESTAMP;", status, JDWPTypeEnum.TIMESTAMP)
        {
        }

        internal static bool Create(JDWPVirtualMachine virtualMachine, JDWPTypeTag typeTag, byte[] id, JDWPClassStatus status, out JDWPPlsqlTimeStampType type)
        {
            type = new JDWPPlsqlTimeStampType(virtualMachine, typeTag, id, status);
            return type.Initialize();
        }

        /// <summary>
        /// Same lookup as the zoned timestamp types: base success plus the first field named
        /// _secondsPrecision.
        /// </summary>
        protected override bool InitializeType()
        {
            bool bFound = false;
            if (base.InitializeType())
            {
                foreach (JDWPField field in m_lstFields)
                {
                    if (field.Name.Equals("_secondsPrecision", StringComparison.OrdinalIgnoreCase))
                    {
                        m_secondsPrecisionField = field;
                        bFound = true;
                        break;
                    }
                }
            }

            return bFound;
        }
    }

    /// <summary>
    /// Wrapper for the TIMESTAMP_WITH_TIMEZONE signature that requires a _secondsPrecision field.
    /// </summary>
    internal class JDWPPlsqlTimeStampTZType : JDWPPlsqlType
    {
        private JDWPField m_secondsPrecisionField;

        internal JDWPField SecondsPrecisionField
        {
            get { return m_secondsPrecisionField; }
        }

        private JDWPPlsqlTimeStampTZType(JDWPVirtualMachine virtualMachine, JDWPTypeTag typeTag, byte[] id, JDWPClassStatus status) :
                                          base(virtualMachine, typeTag, id, "L$Oracle/Builtin/TIMESTAMP_WITH_TIMEZONE;", status, JDWPTypeEnum.TIMESTAMPTZ)
        {
        }

        internal static bool Create(JDWPVirtualMachine virtualMachine, JDWPTypeTag typeTag, byte[] id, JDWPClassStatus status, out JDWPPlsqlTimeStampTZType type)
        {
            type = new JDWPPlsqlTimeStampTZType(virtualMachine, typeTag, id, status);
            return type.Initialize();
        }

        /// <summary>
        /// Returns false, leaving SecondsPrecisionField null, when the base chain fails or the
        /// field is absent.
        /// </summary>
        protected override bool InitializeType()
        {
            bool bFound = false;
            if (base.InitializeType())
            {
                foreach (JDWPField field in m_lstFields)
                {
                    if (field.Name.Equals("_secondsPrecision", StringComparison.OrdinalIgnoreCase))
                    {
                        m_secondsPrecisionField = field;
                        bFound = true;
                        break;
                    }
                }
            }

            return bFound;
        }
    }

    /// <summary>
    /// Common root of every wrapper in this file. It holds the _value and _canBeNull fields each
    /// type needs and passes the signature, status and JDWPTypeEnum value on to JDWPType.
    /// </summary>
    internal abstract class JDWPPlsqlType : JDWPType
    {
        /// <summary>
        /// Set by InitializeType; subclasses can rely on both being non-null only after a
        /// successful initialization.
        /// </summary>
        private JDWPField m_valueField;
        private JDWPField m_canBeNullField;

        internal JDWPField ValueField
        {
            get { return m_valueField; }
        }

        internal JDWPField CanBeNullField
        {
            get { return m_canBeNullField; }
        }

        protected JDWPPlsqlType(JDWPVirtualMachine virtualMachine, JDWPTypeTag typeTag, byte[] id, string signature, JDWPClassStatus status, JDWPTypeEnum typeEnum) :
                                  base(virtualMachine, typeTag, id, signature, status, typeEnum, true)
        {
        }

        /// <summary>
        /// Succeeds only if JDWPType initializes, JDWPUtils.GetTypeNameFromSignature accepts
        /// m_signature, and both fields are found. The null guards keep the first match of each
        /// name, and the loop stops once both are set. For example, _canBeNull then _value ends
        /// after the second field with true, while a list without _canBeNull runs to the end and
        /// returns false.
        /// </summary>
        protected override bool InitializeType()
        {
            bool bFound = false;
            string strType;

            if (base.InitializeType() &&
                JDWPUtils.GetTypeNameFromSignature(m_signature, out strType))
            {
                foreach (JDWPField field in m_lstFields)
                {
                    if (m_valueField == null &&
                        string.Compare(field.Name, "_value", StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        m_valueField = field;
                    }
                    else if (m_canBeNullField == null &&
                             string.Compare(field.Name, "_canBeNull", StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        m_canBeNullField = field;
                    }

                    if (m_valueField != null &&
                        m_canBeNullField != null)
                    {
                        bFound = true;
                        break;
                    }
                }
            }

            return bFound;
        }
    }
}
