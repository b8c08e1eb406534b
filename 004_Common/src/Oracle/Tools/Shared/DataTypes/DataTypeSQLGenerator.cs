using System.Globalization;
using Oracle.Management.Omo;

namespace Oracle.Tools.Shared.DataTypes
{
    /// <summary>
    /// Writes the type clause of a column or parameter, as in CREATE TABLE
    /// </summary>
    public static class DataTypeSQLGenerator
    {
        /// <summary>
        /// The type clause: VARCHAR2(20), NUMBER(8,2), a REF or a user type qualified by its owner
        /// when that is not the given schema (or always when qualifyUserTypes)
        /// </summary>
        public static string GetDataTypeStatement(OracleDataType dataType, TypeUtilsBase typeUtils, bool qualifyUserTypes, DatabaseVersion version, string schema)
        {
            string name = dataType.TypeName;
            if (dataType.IsUserDefined)
            {
                string typeName = UtilsBase.FormatIdentifier(name);
                // The owner prefix is added only when it is known. It is then added always under
                // qualifyUserTypes, or otherwise only when it differs from the given schema.
                if (!string.IsNullOrEmpty(dataType.TypeSchema) && (qualifyUserTypes || dataType.TypeSchema != schema))
                    typeName = UtilsBase.FormatIdentifier(dataType.TypeSchema) + "." + typeName;
                // A modifier goes before the name, as in REF SCOTT.T_ADDR.
                return string.IsNullOrEmpty(dataType.TypeModifier) ? typeName : dataType.TypeModifier + " " + typeName;
            }
            if (typeUtils.HasSize(name) && dataType.Size > 0)
            {
                // NCHAR and NVARCHAR2 sizes are halved, so a Size of 40 prints as NVARCHAR2(20). A
                // Size of 0 prints no clause at all.
                decimal size = name == "NCHAR" || name == "NVARCHAR2" ? dataType.Size / 2 : dataType.Size;
                return name + "(" + Format(size) + ")";
            }
            if (typeUtils.HasPrecision(name))
            {
                // FLOAT with precision 126 prints bare, the same as a default precision, so only
                // FLOAT(63) and the like carry a clause.
                if (name == "FLOAT")
                    return dataType.IsDefaultPrecision || dataType.Precision == 126 ? name : name + "(" + Format(dataType.Precision) + ")";
                // A scale of 0 is dropped: precision 8 with scale 0 gives NUMBER(8), and with
                // scale 2 gives NUMBER(8,2).
                if (!dataType.IsDefaultPrecision)
                    return name + "(" + Format(dataType.Precision) + (dataType.IsDefaultScale || dataType.Scale == 0 ? "" : "," + Format(dataType.Scale)) + ")";
                // A scale without a precision prints a star, as in NUMBER(*,2).
                if (!dataType.IsDefaultScale)
                    return name + "(*," + Format(dataType.Scale) + ")";
            }
            return name;
        }

        private static string Format(decimal value)
        {
            // Fractions are cut, not rounded, and the invariant culture keeps the digits
            // independent of the machine's settings.
            return decimal.Truncate(value).ToString(CultureInfo.InvariantCulture);
        }
    }
}
