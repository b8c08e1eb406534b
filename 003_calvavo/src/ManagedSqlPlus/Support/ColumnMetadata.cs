using System;
using Oracle.Management.Omo;

namespace ZalraNia.ManagedSqlPlus.Support
{
    /// <summary>
    /// A column of a text result: its name, type and the width SQL*Plus gives it.
    /// </summary>
    internal class ColumnMetadata
    {
        /// <summary>SQL*Plus NUMWIDTH</summary>
        private const int NumberWidth = 10;

        private readonly DbProvider m_provider;

        public ColumnMetadata(DbProvider provider)
        {
            m_provider = provider;
        }

        public string Name { get; set; }
        public Type Type { get; set; }
        public object ProviderType { get; set; }
        public int Ordinal { get; set; }
        public int MaxLength { get; set; }
        public int Size { get; set; }
        public int NumericPrecision { get; set; }
        public int NumericScale { get; set; }
        public bool IsUnique { get; set; }
        public bool IsKey { get; set; }
        public bool IsRowID { get; set; }
        public bool IsByteSemantic { get; set; }
        public bool AllowDBNull { get; set; }
        public bool Visible { get; set; } = true;

        private bool IsNumeric => Type != null && (Type == typeof(decimal) || Type == typeof(double) || Type == typeof(float) ||
            Type == typeof(int) || Type == typeof(long) || Type == typeof(short) || Type == typeof(byte));

        /// <summary>numbers take NUMWIDTH, other columns their size; a heading is never cut below its name for numbers</summary>
        public int Width
        {
            get
            {
                if (IsNumeric)
                {
                    // The width is NUMWIDTH unless the name is longer. For example, "ID" gives 10
                    // and "TOTAL_AMOUNT_DUE" gives 16.
                    return Math.Max(NumberWidth, (Name ?? string.Empty).Length);
                }
                // A MaxLength of zero or less falls back to the name's length, and the width is
                // never below 1. For example, an empty name with no length gives 1.
                return Math.Max(1, MaxLength > 0 ? MaxLength : (Name ?? string.Empty).Length);
            }
        }

        /// <summary>composite format of the column's values: numbers right aligned, the rest left aligned</summary>
        public string Format => GetFormatWithIndex(0, false);

        public string GetFormatWithIndex(int index, bool isHtml)
        {
            // A negative alignment pads on the right, so the value is left aligned. For example,
            // index 2 gives "{2,10}" for a number and "{2,-20}" for text of width 20.
            string format = "{" + index + "," + (IsNumeric ? string.Empty : "-") + Width + "}";
            // The HTML form keeps the placeholder inside a td cell with CRLF breaks, so it still
            // works as a composite format.
            return isHtml ? string.Format("<td>\r\n{0}\r\n</td>\r\n", format) : format;
        }
    }

    /// <summary>
    /// Turns a value read from the database into what a text result shows.
    /// </summary>
    internal static class OracleUILQueryCommand
    {
        public static object ConvertToValueFromOracleType(object value, DbProvider provider, int maxFetchSize, int lobOffset, OracleBFileFetchMode bfileFetchMode, bool asString)
        {
            // Null and DBNull come back as they are, without reaching the provider.
            if (value == null || value is DBNull)
            {
                return value;
            }
            // Without a provider the raw value comes back unchanged.
            return provider != null ? provider.ConvertToValueFromOracleType(value, maxFetchSize, lobOffset, bfileFetchMode, asString) : value;
        }
    }
}
