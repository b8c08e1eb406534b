/*
 * Helpers for the debugger's JDWP layer: they check raw packet headers, compare and test byte IDs,
 * read class signatures of the form "L$Oracle/...;", and classify user-defined types.
 * GetPLSQLTypeEnum maps a builtin signature to a type enum. GetProgramInfo splits a signature into
 * program kind, schema and name, and GetTypeNameFromSignature turns that result into a dotted
 * name. The value overload of FindUDTType resolves the reference type and then reads that type's
 * "_type" field through the other overload. The only shared state is the two static regexes, which
 * split identifiers on separators that are not inside double quotes.
 */
using System.Text.RegularExpressions;

namespace VelreNia.JDWP
{
    /// <summary>
    /// A util explains signature format into specific java class type.
    /// </summary>
    internal static class JDWPUtils
    {
        /// <summary>
        /// Check if the packet is a Reply message
        /// </summary>
        internal static bool IsReplyMessage(byte[] packetBytes)
        {
            // A JDWP header has a 4-byte length, a 4-byte id and then the flags byte at index 8,
            // so an array shorter than 9 bytes is reported as not a reply instead of throwing on
            // the index.
            if (9 > packetBytes.Length)
            {
                return false;
            }
            // Command packets carry 0 in the flags byte. Any nonzero flags value is treated as a
            // reply, not only the reply bit.
            if (packetBytes[8] == 0)
            {
                return false;
            }
            return true;
        }


        /// <summary>
        /// Check whether or not two ID are identical
        /// </summary>
        internal static bool IsSameID(byte[] id1, byte[] id2)
        {
            // IDs are compared byte by byte, so arrays of different lengths are never equal and
            // two empty arrays are equal. A null argument throws.
            if (id1.Length != id2.Length)
            {
                return false;
            }
            for (int i = 0; i < id1.Length; i++)
            {
                if (id1[i] != id2[i])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Get JDWPTypeEnum value from input Java class signature
        /// </summary>
        internal static JDWPTypeEnum GetPLSQLTypeEnum(string signature)
        {
            // Any signature that matches no builtin prefix stays REFERENCE. Matching ignores case
            // and the first match in the chain wins. The trailing ';' in each prefix keeps
            // "TIMESTAMP;" from catching "TIMESTAMP_WITH_TIMEZONE;" and "LONG;" from catching
            // "LONGRAW;".
            JDWPTypeEnum type = JDWPTypeEnum.REFERENCE;
            // Those types below all belongs to Oracle/Builtin in PL/SQL
            if (signature.StartsWith("L$Oracle/Builtin/BINARY_DOUBLE;", System.StringComparison.OrdinalIgnoreCase))
                type = JDWPTypeEnum.BINARY_DOUBLE;
            else if (signature.StartsWith("L$Oracle/Builtin/NUMBER;", System.StringComparison.OrdinalIgnoreCase))
                type = JDWPTypeEnum.NUMBER;
            else if (signature.StartsWith("L$Oracle/Builtin/PLS_INTEGER;", System.StringComparison.OrdinalIgnoreCase))
                type = JDWPTypeEnum.PLSINTEGER;
            else if (signature.StartsWith("L$Oracle/Builtin/BINARY_FLOAT;", System.StringComparison.OrdinalIgnoreCase))
                type = JDWPTypeEnum.BINARY_FLOAT;
            else if (signature.StartsWith("L$Oracle/Builtin/BOOLEAN;", System.StringComparison.OrdinalIgnoreCase))
                type = JDWPTypeEnum.BOOLEAN;
            else if (signature.StartsWith("L$Oracle/Builtin/FLOAT;", System.StringComparison.OrdinalIgnoreCase))
                type = JDWPTypeEnum.FLOAT;
            else if (signature.StartsWith("L$Oracle/Builtin/DATE;", System.StringComparison.OrdinalIgnoreCase))
                type = JDWPTypeEnum.DATE;
            else if (signature.StartsWith("L$Oracle/Builtin/CHAR;", System.StringComparison.OrdinalIgnoreCase))
                type = JDWPTypeEnum.CHAR;
            else if (signature.StartsWith("L$Oracle/Builtin/NCHAR;", System.StringComparison.OrdinalIgnoreCase))
                type = JDWPTypeEnum.NCHAR;
            else if (signature.StartsWith("L$Oracle/Builtin/VARCHAR2;", System.StringComparison.OrdinalIgnoreCase))
                type = JDWPTypeEnum.VARCHAR2;
            else if (signature.StartsWith("L$Oracle/Builtin/NVARCHAR2;", System.StringComparison.OrdinalIgnoreCase))
                type = JDWPTypeEnum.NVARCHAR2;
            else if (signature.StartsWith("L$Oracle/Builtin/MLSLABEL;", System.StringComparison.OrdinalIgnoreCase))
                type = JDWPTypeEnum.MLSLABEL;
            else if (signature.StartsWith("L$Oracle/Builtin/RAW;", System.StringComparison.OrdinalIgnoreCase))
                type = JDWPTypeEnum.RAW;
            else if (signature.StartsWith("L$Oracle/Builtin/ROWID;", System.StringComparison.OrdinalIgnoreCase))
                type = JDWPTypeEnum.ROWID;
            else if (signature.StartsWith("L$Oracle/Builtin/LONG;", System.StringComparison.OrdinalIgnoreCase))
                type = JDWPTypeEnum.LONG;
            else if (signature.StartsWith("L$Oracle/Builtin/LONGRAW;", System.StringComparison.OrdinalIgnoreCase))
                type = JDWPTypeEnum.LONGRAW;
            else if (signature.StartsWith("L$Oracle/Builtin/UROWID;", System.StringComparison.OrdinalIgnoreCase))
                type = JDWPTypeEnum.UROWID;
            else if (signature.StartsWith("L$Oracle/Builtin/BLOB;", System.StringComparison.OrdinalIgnoreCase))
                type = JDWPTypeEnum.BLOB;
            else if (signature.StartsWith("L$Oracle/Builtin/CLOB;", System.StringComparison.OrdinalIgnoreCase))
                type = JDWPTypeEnum.CLOB;
            else if (signature.StartsWith("L$Oracle/Builtin/NCLOB;", System.StringComparison.OrdinalIgnoreCase))
                type = JDWPTypeEnum.NCLOB;
            else if (signature.StartsWith("L$Oracle/Builtin/BFILE;", System.StringComparison.OrdinalIgnoreCase))
                type = JDWPTypeEnum.BFILE;
            else if (signature.StartsWith("L$Oracle/Builtin/TIMESTAMP;", System.StringComparison.OrdinalIgnoreCase))
                type = JDWPTypeEnum.TIMESTAMP;
            else if (signature.StartsWith("L$Oracle/Builtin/TIMESTAMP_WITH_TIMEZONE;", System.StringComparison.OrdinalIgnoreCase))
                type = JDWPTypeEnum.TIMESTAMPTZ;
            else if (signature.StartsWith("L$Oracle/Builtin/TIMESTAMP_WITH_LOCAL_TIMEZONE;", System.StringComparison.OrdinalIgnoreCase))
                type = JDWPTypeEnum.TIMESTAMPLTZ;
            else if (signature.StartsWith("L$Oracle/Builtin/INTERVAL_YEAR_TO_MONTH;", System.StringComparison.OrdinalIgnoreCase))
                type = JDWPTypeEnum.INTERVALYM;
            else if (signature.StartsWith("L$Oracle/Builtin/INTERVAL_DAY_TO_SECOND;", System.StringComparison.OrdinalIgnoreCase))
                type = JDWPTypeEnum.INTERVALDS;
            else if (signature.StartsWith("L$Oracle/Builtin/OPAQUE;", System.StringComparison.OrdinalIgnoreCase))
                type = JDWPTypeEnum.OPAQUETYPE;
            // Special REF CURSOR
            if (signature.StartsWith("L$Oracle/Builtin/REFCURSOR;", System.StringComparison.OrdinalIgnoreCase))
                type = JDWPTypeEnum.REFCURSOR;
            // REFCURSOR is tested by a separate if after the chain. Because its prefix matches
            // none of the earlier ones, the result is the same as if it were part of the chain.
            return type;
        }

        /// <summary>
        /// Get Database PLSQL Version
        /// </summary>
        internal static int GetDBVersion(string strVersion)
        {
            // Returns -1 only for null or blank input. int.TryParse writes 0 when it fails, so
            // "abc.1" gives 0, while "19.3.0" gives 19 from the part before the first dot.
            int nVersion = -1;
            if (!string.IsNullOrWhiteSpace(strVersion))
            {
                string[] arrParts = strVersion.Split(".");
                if (arrParts.Length > 0)
                {
                    int.TryParse(arrParts[0], out nVersion);
                }
            }
            return nVersion;
        }

        /// <summary>
        /// Get Oracle PLSQL database data type from a given signature
        /// </summary>
        internal static bool GetTypeNameFromSignature(string signature, out string typeName)
        {
            // Builds on GetProgramInfo. For example, "L$Oracle/Package/HR/PKG;" gives schema "HR"
            // and name "PKG", and joining them yields "HR.PKG".
            bool bOK = false;
            typeName = string.Empty;
            if (GetProgramInfo(signature, out _, out string schemaName, out string programName))
            {
                if (string.IsNullOrEmpty(schemaName))
                    typeName = programName;
                else
                    typeName = string.Format("{0}.{1}", schemaName, programName);
                // Slashes left outside quotes in the program name also become dots. For example, a
                // three-part fallback name "A/B/C" becomes "A.B.C", while a quoted "X/Y" keeps its
                // slash.
                string[] arrParts = JDWPUtils.s_SplitIdentifierPatternForwardSlash.Split(typeName);
                typeName = string.Join(".", arrParts);
                bOK = true;
            }
            return bOK;
        }


        /// <summary>
        /// Get name of current program
        /// </summary>
        internal static bool GetProgramInfo(string signature, out PLSQL_PROGRAM_TYPE programType, out string schemaName, out string programName)
        {
            // All out values are reset first, so callers see PLTYP_NO and empty strings when no
            // branch sets them.
            bool bOK = false;
            programType = PLSQL_PROGRAM_TYPE.PLTYP_NO;
            schemaName = string.Empty;
            programName = string.Empty;
            // Reading index 1 needs at least two characters, or an IndexOutOfRangeException is
            // thrown. Signatures without '$' there skip parsing and use the whole string as the
            // program name.
            if (signature[1] == '$')
            {
                // <signature>
                //    <L$Oracle/Procedure/[schema/]procedure;>
                //    <L$Oracle/Function/[schema/]function;>
                //    <L$Oracle/Package/[schema/]package;>
                //    <L$Oracle/PackageBody/[schema/]package;>
                //    <L$Oracle/Trigger/[schema/]trigger;>
                // NET
                //    <L$Oracle/[schema/]function;>

                int nStrIndex;
                string strID = null;

                // Each known kind sets the program type and takes the text between the prefix and
                // the last character, which drops the ';'. The "Package/" and "Type/" prefixes end
                // in '/', so they never match "PackageBody/" or "TypeBody/".
                if (signature.StartsWith("L$Oracle/Builtin/", System.StringComparison.OrdinalIgnoreCase))
                {
                    programType = PLSQL_PROGRAM_TYPE.PLTYP_BLT;
                    nStrIndex = "L$Oracle/Builtin/".Length;
                    strID = signature[nStrIndex..^1];
                }
                else if (signature.StartsWith("L$Oracle/Procedure/", System.StringComparison.OrdinalIgnoreCase))
                {
                    programType = PLSQL_PROGRAM_TYPE.PLTYP_PROC;
                    nStrIndex = "L$Oracle/Procedure/".Length;
                    // For example, "L$Oracle/Procedure/HR/P;" yields strID "HR/P".
                    strID = signature[nStrIndex..^1];
                }
                else if (signature.StartsWith("L$Oracle/Function/", System.StringComparison.OrdinalIgnoreCase))
                {
                    programType = PLSQL_PROGRAM_TYPE.PLTYP_FUNC;
                    nStrIndex = "L$Oracle/Function/".Length;
                    strID = signature[nStrIndex..^1];
                }
                else if (signature.StartsWith("L$Oracle/Package/", System.StringComparison.OrdinalIgnoreCase))
                {
                    programType = PLSQL_PROGRAM_TYPE.PLTYP_PACK;
                    nStrIndex = "L$Oracle/Package/".Length;
                    strID = signature[nStrIndex..^1];
                }
                else if (signature.StartsWith("L$Oracle/PackageBody/", System.StringComparison.OrdinalIgnoreCase))
                {
                    programType = PLSQL_PROGRAM_TYPE.PLTYP_PACKBODY;
                    nStrIndex = "L$Oracle/PackageBody/".Length;
                    strID = signature[nStrIndex..^1];
                }
                else if (signature.StartsWith("L$Oracle/Trigger/", System.StringComparison.OrdinalIgnoreCase))
                {
                    programType = PLSQL_PROGRAM_TYPE.PLTYP_TRIG;
                    nStrIndex = "L$Oracle/Trigger/".Length;
                    strID = signature[nStrIndex..^1];
                }
                else if (signature.StartsWith("L$Oracle/Block/", System.StringComparison.OrdinalIgnoreCase))
                {
                    programType = PLSQL_PROGRAM_TYPE.PLTYP_BLK;
                    nStrIndex = "L$Oracle/Block/".Length;
                    strID = signature[nStrIndex..^1];
                }
                else if (signature.StartsWith("L$Oracle/Type/", System.StringComparison.OrdinalIgnoreCase))
                {
                    programType = PLSQL_PROGRAM_TYPE.PLTYP_TYPE;
                    nStrIndex = "L$Oracle/Type/".Length;
                    strID = signature[nStrIndex..^1];
                }
                else if (signature.StartsWith("L$Oracle/TypeBody/", System.StringComparison.OrdinalIgnoreCase))
                {
                    programType = PLSQL_PROGRAM_TYPE.PLTYP_TYPEBODY;
                    nStrIndex = "L$Oracle/TypeBody/".Length;
                    strID = signature[nStrIndex..^1];
                }
                // This is the fallback when no known kind matched, or when the kind matched but
                // nothing was left after stripping. In the second case the programType already set
                // is kept. A generic "L$Oracle/" prefix and the last character are stripped;
                // otherwise the full signature is used.
                if (string.IsNullOrEmpty(strID))
                {
                    strID = signature;
                    if (strID.StartsWith("L$Oracle/", System.StringComparison.OrdinalIgnoreCase))
                    {
                        nStrIndex = "L$Oracle/".Length;
                        strID = signature[nStrIndex..^1];
                    }
                }
                // The split skips slashes inside double quotes, so a quoted name that contains '/'
                // stays a single part.
                var arrID = JDWPUtils.s_SplitIdentifierPatternForwardSlash.Split(strID);
                if (arrID.Length == 0)
                {
                    programName = strID;
                    bOK = true;
                }
                else if (arrID.Length == 1)
                {
                    // With one part there is no schema, and schemaName stays empty.
                    programName = arrID[0];
                    bOK = true;
                }
                else if (arrID.Length == 2)
                {
                    // With two parts the first is the schema and the second the program, for
                    // example "HR/P" gives schema "HR" and program "P".
                    schemaName = arrID[0];
                    programName = arrID[1];
                    bOK = true;
                }
                else
                {
                    // This is a strange sinario.
                    programName = strID;
                    // With three or more parts, the whole strID is the default program name. If it
                    // begins with the current session's schema name (a case-sensitive match)
                    // followed by '/', that schema is split off. For example, schema "USER" with
                    // "USER/BUGS/X" gives schema "USER" and program "BUGS/X".
                    string strSchemaName = QuaveVel.VsCodeDebuggerAdapter.Server.DatabaseDebugSessionFactory.GetSessionSchemaName();
                    if (!string.IsNullOrEmpty(strSchemaName) && strID.StartsWith(strSchemaName))
                    {
                        // This is the same sinario like: L$Oracle/<Program Name>/USER/BUGS
                        string strSubPart = strID[strSchemaName.Length..];
                        // At least one character must follow the slash. Otherwise programName
                        // stays the whole strID and schemaName stays empty.
                        if (strSubPart.Length > 1 && strSubPart.StartsWith("/"))
                        {
                            schemaName = strSchemaName;
                            programName = strSubPart[1..];
                        }
                    }
                    // This branch always reports success, whether or not a schema was split off.
                    bOK = true;
                }
            }
            else
            {
                programName = signature;
                bOK = true;
            }
            return bOK;
        }

        /// <summary>
        /// Find Oracle UDT namespace
        /// </summary>
        internal static bool FindUDTType(JDWPRefValue objRef, out UDT_TYPE udtType)
        {
            bool bOK = false;
            udtType = UDT_TYPE.UDTTYP_NONE;
            // first get the reference type of this object
            if (objRef.GetReferenceType(out JDWPRefType objRefType))
            {
                // Returns false if the object's reference type cannot be fetched. Otherwise the
                // result comes from the overload that takes a reference type.
                bOK = FindUDTType(objRefType, out udtType);
            }
            return bOK;
        }
        internal static bool FindUDTType(JDWPRefType refType, out UDT_TYPE udtType)
        {
            bool bOK = false;
            udtType = UDT_TYPE.UDTTYP_NONE;
            // Success needs three things: a field named "_type" exists, its value has the STRING
            // tag, and the string can be read. Any failure returns false with UDTTYP_NONE.
            if (refType.GetFieldFromName("_type", out JDWPField fldType))
            {
                if (refType.GetValueOfField(fldType, out JDWPValue fldValue))
                {
                    if (fldValue.Tag == JDWPTag.STRING)
                    {
                        if (((JDWPRefStringValue)fldValue).GetValue(out string strTypeValue))
                        {
                            // Note UDT type could be: "object", "record", "varray", "nested table", "indexed table", "associative array"
                            udtType = UDT_TYPE.UDTTYP_NONE;
                            // The match is exact and case-sensitive. "indexed table" and
                            // "associative array" both map to UDTTYP_INDEXTABLE.
                            switch (strTypeValue)
                            {
                                case "object":
                                    udtType = UDT_TYPE.UDTTYP_OBJECT;
                                    break;
                                case "record":
                                    udtType = UDT_TYPE.UDTTYP_RECORD;
                                    break;
                                case "varray":
                                    udtType = UDT_TYPE.UDTTYP_VARRAY;
                                    break;
                                case "nested table":
                                    udtType = UDT_TYPE.UDTTYP_NESTEDTABLE;
                                    break;
                                case "indexed table":
                                case "associative array":
                                    udtType = UDT_TYPE.UDTTYP_INDEXTABLE;
                                    break;
                                default:
                                    break;
                            }
                            // An unrecognised "_type" string still returns true, with udtType left
                            // as UDTTYP_NONE, so callers must check the type as well as the return
                            // value.
                            bOK = true;
                        }
                    }
                }
            }
            return bOK;
        }

        internal static bool IsValidID(byte[] id)
        {
            // An ID counts as valid when any byte is nonzero. An empty array returns false.
            foreach (byte nItem in id)
            {
                if (nItem != 0)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// The lookbehind allows a '.' only when an even number of double quotes comes before it
        /// from the start of the string. This means dots inside quoted identifiers are not split
        /// on, for example HR."A.B".C splits into HR, "A.B" and C.
        /// </summary>
        internal static Regex s_SplitIdentifierPatternDot = new Regex(@"(?<=^(?:[^""]*""[^""]*"")*[^""]*)\.", RegexOptions.Compiled | RegexOptions.Singleline);
        /// <summary>
        /// Works the same way as the dot pattern, but splits on '/'. GetProgramInfo and
        /// GetTypeNameFromSignature use it.
        /// </summary>
        internal static Regex s_SplitIdentifierPatternForwardSlash = new Regex(@"(?<=^(?:[^""]*""[^""]*"")*[^""]*)/", RegexOptions.Compiled | RegexOptions.Singleline);
    }
}
