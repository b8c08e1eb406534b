using System.Data;
using Oracle.Management.Omo;

namespace Oracle.Tools.Shared.DataTypes
{
    /// <summary>
    /// An Oracle data type as the dictionary describes a column or attribute: name, modifier, owner,
    /// size, precision and scale, with the .NET DbType its values map to
    /// </summary>
    public class OracleDataType
    {
        private readonly bool m_isVariableArrayRef;
        private readonly bool m_isUDT;

        /// <summary>
        /// The two flags decide which rule, if any, can mark the type as user-defined in
        /// SetDataTypeAttributes.
        /// </summary>
        public OracleDataType(bool isVariableArrayRef = false, bool isUDT = false)
        {
            m_isVariableArrayRef = isVariableArrayRef;
            m_isUDT = isUDT;
        }

        public string TypeName { get; set; } = string.Empty;
        /// <summary>REF or POINTER for references to object types</summary>
        public string TypeModifier { get; set; } = string.Empty;
        public string TypeSchema { get; set; } = string.Empty;
        public decimal Size { get; set; }
        public decimal Precision { get; set; }
        public decimal Scale { get; set; }
        /// <summary>
        /// Both flags stay true until a caller sets them. While true, DataTypeSQLGenerator prints
        /// no precision or scale clause.
        /// </summary>
        public bool IsDefaultPrecision { get; set; } = true;
        public bool IsDefaultScale { get; set; } = true;
        public DbType DbType { get; private set; } = DbType.String;
        /// <summary>True when the type is not a built-in one (an object, collection or REF type)</summary>
        public bool IsUserDefined { get; private set; }

        /// <summary>
        /// Takes the DATA_TYPE and DATA_TYPE_MOD values of a dictionary row
        /// </summary>
        public void SetDataTypeAttributes(object dataType, object dataTypeModifier)
        {
            // A value that is not a string, such as DBNull, gives an empty name rather than a null
            // one.
            TypeName = dataType is string name ? name.Trim() : string.Empty;
            TypeModifier = dataTypeModifier is string modifier ? modifier.Trim() : string.Empty;
            PLSQLType plsqlType = UtilsBase.GetPLSQLType(TypeName);
            // With isUDT, a non-empty name that GetPLSQLType reports as OTHER counts as
            // user-defined. With isVariableArrayRef, a REF modifier also counts, whatever the
            // name.
            IsUserDefined = (m_isUDT && plsqlType == PLSQLType.OTHER && TypeName.Length > 0) || (m_isVariableArrayRef && TypeModifier == "REF");
            // Only the text before a parenthesis decides the DbType, so TIMESTAMP(6) maps like
            // TIMESTAMP.
            switch (TypeName.Split('(')[0].Trim())
            {
                case "NUMBER":
                case "FLOAT":
                case "INTEGER":
                case "DECIMAL":
                case "PLS_INTEGER":
                case "BINARY_INTEGER":
                    DbType = DbType.Decimal;
                    break;
                case "BINARY_DOUBLE":
                case "BINARY_FLOAT":
                    DbType = DbType.Double;
                    break;
                case "DATE":
                case "TIMESTAMP":
                    DbType = DbType.DateTime;
                    break;
                case "RAW":
                case "LONG RAW":
                case "BLOB":
                case "BFILE":
                    DbType = DbType.Binary;
                    break;
                default:
                    // Any name not listed above becomes String, unless it was marked user-defined.
                    DbType = IsUserDefined ? DbType.Object : DbType.String;
                    break;
            }
        }
    }
}
