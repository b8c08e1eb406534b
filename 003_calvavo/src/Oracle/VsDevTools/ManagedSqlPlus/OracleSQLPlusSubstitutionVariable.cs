using System;
using System.Globalization;

namespace Oracle.VsDevTools.ManagedSqlPlus
{
    /// <summary>
    /// A &amp;name or &amp;&amp;name reference in a command, or a DEFINE'd variable of the session.
    /// </summary>
    internal class OracleSQLPlusSubstitutionVariable
    {
        public string Name { get; set; }

        public object Value { get; set; }

        /// <summary>CHAR, NUMBER, DATE or BINARY_FLOAT/BINARY_DOUBLE (ACCEPT ... NUMBER)</summary>
        public string SQLPlusDataType { get; set; } = "CHAR";

        /// <summary>true for &amp;&amp;name: the value given is kept as a DEFINE</summary>
        public bool StoreValue { get; set; }

        /// <summary>position of the reference in its line, at the first substitution character</summary>
        public int postion { get; set; }

        /// <summary>the reference ends with the CONCAT character, which is dropped on substitution</summary>
        public bool IsTerminatorPresent { get; set; }

        public static Type GetDotNetType(string sqlPlusDataType)
        {
            // Matching is case-insensitive, and null counts as CHAR. For example, "num" gives
            // decimal and "VARCHAR2" gives string.
            switch ((sqlPlusDataType ?? string.Empty).ToUpperInvariant())
            {
                case "NUMBER":
                case "NUM":
                    return typeof(decimal);
                case "BINARY_FLOAT":
                    return typeof(float);
                case "BINARY_DOUBLE":
                    return typeof(double);
                case "DATE":
                    return typeof(DateTime);
                default:
                    return typeof(string);
            }
        }

        /// <summary>
        /// Checks that a value given for a variable of the type can be used; the message says why not.
        /// </summary>
        public static Tuple<bool, string> Validate(object value, Type type, string sqlPlusDataType)
        {
            // A null value becomes empty text, which fails every numeric and date check. Text of
            // any other type is always valid.
            string text = Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty;
            bool valid = true;
            if (type == typeof(decimal) || type == typeof(float) || type == typeof(double))
            {
                // All three numeric types are checked by parsing a double with the invariant
                // culture, so "1.5" and "1e3" pass but "1,5" fails.
                valid = double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out _);
            }
            else if (type == typeof(DateTime))
            {
                valid = DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out _);
            }
            // For example, "abc" as NUMBER gives: SP2-0425: "abc" is not a valid NUMBER. The
            // message is empty when valid.
            return new Tuple<bool, string>(valid, valid ? string.Empty : string.Format("SP2-0425: \"{0}\" is not a valid {1}", text, sqlPlusDataType));
        }
    }
}
