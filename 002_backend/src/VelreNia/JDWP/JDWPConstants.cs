/*
 * String constants shared by the JDWP layer: filter patterns, separators, quote marks, type
 * display names, the NULL text, the idle signature and the handshake text.
 */
namespace VelreNia.JDWP
{
    internal static class JDWPConstStrings
    {
        internal const string OracleFilter = "$Oracle.*";
        internal const string BlockFilter = "$Oracle.block.*";
        internal const string Dot = ".";
        internal const string Comma = ",";
        internal const string Space = " ";
        internal const string EqualTo = "=";

        internal const string SingleQuote = "'";
        internal const string DoubleQuotes = "\"";
        internal const string Line = "Line";
        internal const string Thread = "Thread";
        internal const string Normal = "Normal";
        internal const string ReturnTypeName = "_return";
        internal const string ObjectTypeName = "object";
        internal const string RecordTypeName = "record";
        internal const string VarrayTypeName = "varray";
        internal const string NestedTableTypeName = "nested table";
        internal const string IndexTableTypeName = "indexed table";
        internal const string AssocArrayTypeName = "associative array";
        internal const string Null = "NULL";
        /// <summary>
        /// Uses the slash-separated form that CreatePLSQLSignature builds for BuiltinType, but
        /// without the trailing semicolon.
        /// </summary>
        internal const string IDLESIGNATURE = "L$Oracle/Builtin/IDLE";
        /// <summary>
        /// In JDWP both sides exchange this exact ASCII text right after connecting, before any
        /// packet.
        /// </summary>
        internal const string JDWPHandshake = "JDWP-Handshake";
    }
}
