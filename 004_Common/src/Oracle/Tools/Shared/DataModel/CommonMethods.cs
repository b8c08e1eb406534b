using System.Text.RegularExpressions;

namespace Oracle.Tools.Shared.DataModel
{
    /// <summary>
    /// Helpers shared by the explorer jobs: object type names, source headers, DDL
    /// </summary>
    public static partial class CommonMethods
    {
        /// <summary>
        /// Group 1 is the kind, group 2 the first name (quoted, or bare with $ and #), and group 3
        /// an optional ".name". When group 3 is present, group 2 already holds a schema. PACKAGE
        /// BODY and TYPE BODY must stay ahead of PACKAGE and TYPE; otherwise "PACKAGE BODY X" would
        /// match PACKAGE with the name BODY. Without Multiline, ^ anchors only at the start of the
        /// text.
        /// </summary>
        private static readonly Regex s_sourceHeader = new Regex(
            "^\\s*(PACKAGE\\s+BODY|TYPE\\s+BODY|PROCEDURE|FUNCTION|PACKAGE|TRIGGER|TYPE)\\s+(\"[^\"]+\"|[\\w$#]+)(\\s*\\.\\s*(\"[^\"]+\"|[\\w$#]+))?",
            RegexOptions.IgnoreCase);

        /// <summary>
        /// The OBJECT_TYPE the data dictionary uses for an explorer object type
        /// </summary>
        public static string GetSchemaObjectTypeFromDDEXType(OracleDDEXObjectTypes ddexType)
        {
            // Members not listed fall through to the name-based rules below.
            switch (ddexType)
            {
                case OracleDDEXObjectTypes.TABLE:
                case OracleDDEXObjectTypes.EXTERNAL_TABLE:
                case OracleDDEXObjectTypes.GLOBAL_TEMPORARY_TABLE:
                case OracleDDEXObjectTypes.ORACLE_SCHEMA_TABLES:
                    return "TABLE";
                case OracleDDEXObjectTypes.VIEW:
                case OracleDDEXObjectTypes.EDITIONING_VIEW:
                case OracleDDEXObjectTypes.EXTERNAL_VIEW:
                case OracleDDEXObjectTypes.ORACLE_SCHEMA_VIEWS:
                    return "VIEW";
                case OracleDDEXObjectTypes.MATERIALIZED_VIEW:
                case OracleDDEXObjectTypes.ORACLE_SCHEMA_MVIEWS:
                    return "MATERIALIZED VIEW";
                case OracleDDEXObjectTypes.PROCEDURE:
                case OracleDDEXObjectTypes.PROCEDURE_PARAMETER:
                    return "PROCEDURE";
                case OracleDDEXObjectTypes.FUNCTION:
                case OracleDDEXObjectTypes.FUNCTION_PARAMETER:
                    return "FUNCTION";
                case OracleDDEXObjectTypes.PACKAGE:
                case OracleDDEXObjectTypes.PACKAGE_PROCEDURE:
                case OracleDDEXObjectTypes.PACKAGE_FUNCTION:
                case OracleDDEXObjectTypes.PACKAGE_PROCEDURE_PARAMETER:
                    return "PACKAGE";
                case OracleDDEXObjectTypes.PACKAGE_BODY:
                    return "PACKAGE BODY";
                case OracleDDEXObjectTypes.OraDDEX_UserDataType:
                    return "TYPE";
                case OracleDDEXObjectTypes.OraDDEX_UDTTypeBody:
                    return "TYPE BODY";
                case OracleDDEXObjectTypes.SEQUENCE:
                    return "SEQUENCE";
                case OracleDDEXObjectTypes.SYNONYM:
                    return "SYNONYM";
                case OracleDDEXObjectTypes.USER:
                case OracleDDEXObjectTypes.CURRENT_USER:
                case OracleDDEXObjectTypes.ORACLE_USERS:
                    return "USER";
            }
            // A member ending in _INDEX maps to "INDEX". Any unmatched name has its underscores
            // replaced by spaces, so A_B gives "A B".
            string name = ddexType.ToString();
            if (name.EndsWith("_INDEX"))
                return "INDEX";
            if (name.EndsWith("_CONSTRAINT"))
                return "CONSTRAINT";
            // Suffix tests are case-sensitive, which is why all three spellings are listed.
            if (name.EndsWith("TRIGGER") || name.EndsWith("TriggerMain") || name.EndsWith("Trigger"))
                return "TRIGGER";
            return name.Replace('_', ' ');
        }

        /// <summary>
        /// The source of a unit as ALL_SOURCE keeps it (from its kind keyword on), with the unit name
        /// qualified by its schema when asked to or when it lives in another schema than the connection's
        /// </summary>
        public static string GetBodyText(string source, OracleDDEXObjectTypes objType, string objectSchema, string connectionSchema, bool appendSchema)
        {
            // An empty result here makes GetSourceFromDB return "".
            if (string.IsNullOrWhiteSpace(source))
                return string.Empty;
            Match header = s_sourceHeader.Match(source);
            // Without a recognised header the source is returned unqualified, with only its
            // leading whitespace trimmed.
            if (!header.Success)
                return source.TrimStart();
            // The schema comparison is ordinal and case-sensitive, so "hr" and "HR" count as
            // different schemas and qualify.
            bool qualify = appendSchema || (!string.IsNullOrEmpty(objectSchema) && objectSchema != connectionSchema);
            // A name that is already qualified (group 3), or a missing schema, leaves the text
            // unchanged from the header on.
            if (!qualify || header.Groups[3].Success || string.IsNullOrEmpty(objectSchema))
                return source.Substring(header.Index).TrimStart();
            // Quotes in the schema are doubled. For schema HR, "PROCEDURE p IS" becomes "PROCEDURE
            // \"HR\".p IS". The kind keeps its own spelling and spacing.
            return header.Groups[1].Value + " \"" + objectSchema.Replace("\"", "\"\"") + "\"." + header.Groups[2].Value
                + source.Substring(header.Index + header.Length);
        }
    }
}
