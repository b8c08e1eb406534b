using VelreNia.JDWP;
using System;
using System.Net;
using System.Text.RegularExpressions;

namespace QuaveVel.Common
{
    /// <summary>
    /// Holds the parts read from a source URI query. objectType is the enum name after
    /// debug-trigger codes are folded into Trigger, while objectCode keeps the number as written in
    /// the URI.
    /// </summary>
    internal class UriQueryParameters
    {
        internal string sessionId;
        internal string connectionUri;
        internal string objectType;
        internal int objectCode;
        internal string schemaname;
        internal string objectname;
        internal string connectionname;
        internal UriQueryParameters(string sessionId, string connectionUri, string objectType, int objectCode, string schemaname, string objectname, string connectionname)
        {
            this.sessionId = sessionId;
            this.connectionUri = connectionUri;
            this.objectType = objectType;
            this.objectCode = objectCode;
            this.schemaname = schemaname;
            this.objectname = objectname;
            this.connectionname = connectionname;
        }
    }

    public static class Utilities
    {
        /// <summary>
        /// IsUDTType
        /// Method to check if a local variable is udt type
        /// Returns true if udt, false for all other types
        /// </summary>
        internal static bool IsUDTType(JDWPLocalVariable variable)
        {
            // The result is true only when GetJDWPType finds a type and that type is not a PL/SQL
            // type; a failed lookup gives false.
            const bool isUDT = false;
            if (variable.GetJDWPType(out JDWPType type))
            {
                if (!type.IsPlsqlType)
                    return true;
            }
            return isUDT;
        }
        /// <summary>
        /// True for database versions below 11: 10 gives true, 11 gives false.
        /// </summary>
        internal static bool IsBug5231890(int dbVersion) => (dbVersion < 11);
        /// <summary>
        /// Fills signature from a fixed prefix per DebugType and returns true, so ProcedureType,
        /// "HR", "P1" gives "L$Oracle/Procedure/HR/P1;". BuiltinType leaves out the schema, and any
        /// other DebugType sets signature to null and returns false.
        /// </summary>
        internal static bool CreatePLSQLSignature(DebugType debugProgramType, string schemaName, string programName, out string signature)
        {
            bool res = true;
            const string BuiltinFormat = "{0}{1};";
            const string ObjectFormat = "{0}{1}/{2};";
            switch (debugProgramType)
            {
                case DebugType.BuiltinType:
                    signature = string.Format(BuiltinFormat, "L$Oracle/Builtin/", programName);
                    break;
                case DebugType.BlockType:
                    signature = string.Format(ObjectFormat, "L$Oracle/Block/", schemaName, programName);
                    break;
                case DebugType.FunctionType:
                    signature = string.Format(ObjectFormat, "L$Oracle/Function/", schemaName, programName);
                    break;
                case DebugType.PackageBodyType:
                    signature = string.Format(ObjectFormat, "L$Oracle/PackageBody/", schemaName, programName);
                    break;
                case DebugType.PackageType:
                    signature = string.Format(ObjectFormat, "L$Oracle/Package/", schemaName, programName);
                    break;
                case DebugType.ProcedureType:
                    signature = string.Format(ObjectFormat, "L$Oracle/Procedure/", schemaName, programName);
                    break;
                case DebugType.TriggerType:
                    signature = string.Format(ObjectFormat, "L$Oracle/Trigger/", schemaName, programName);
                    break;
                case DebugType.TypeBodyType:
                    signature = string.Format(ObjectFormat, "L$Oracle/TypeBody/", schemaName, programName);
                    break;
                case DebugType.TypeType:
                    signature = string.Format(ObjectFormat, "L$Oracle/Type/", schemaName, programName);
                    break;
                default:
                    signature = null;
                    res = false;
                    break;
            }
            return res;
        }

        /// <summary>
        /// Drops the first and last characters, splits the rest with the forward-slash split
        /// pattern and rejoins the pieces with a dot.
        /// </summary>
        internal static string ConvertToInputSignatureFormat(string outputSignature)
        {
            string result = outputSignature;
            int inputLength = outputSignature.Length;
            const int startIndex = 1;
            // length is the input length minus 2, so "L$Oracle/Block/HR/B1;" becomes
            // "$Oracle/Block/HR/B1"; with fewer than two characters Substring throws.
            int length = inputLength - 1 - startIndex/*start*/;

            result = result.Substring(startIndex, length);
            String[] identifiers = JDWPUtils.s_SplitIdentifierPatternForwardSlash.Split(result);
            result = string.Join(JDWPConstStrings.Dot, identifiers);
            return result;
        }
        /// <summary>
        /// Returns the input unchanged when it is blank or its query does not parse. Otherwise
        /// objectType plus "Type" selects the DebugType, so "Trigger" gives TriggerType, and the
        /// result is the signature, or null when CreatePLSQLSignature rejects the type.
        /// </summary>
        internal static string GetPLSQLSignatureFromSourceName(string sourceName)
        {
            string result = sourceName;
            if (!string.IsNullOrWhiteSpace(sourceName))
            {
                UriQueryParameters queryParameters = GetQueryParameters(WebUtility.UrlDecode(sourceName));
                if (queryParameters != null)
                    CreatePLSQLSignature((DebugType)Enum.Parse(typeof(DebugType), queryParameters.objectType + "Type"), queryParameters.schemaname, queryParameters.objectname, out result);
            }
            return result;
        }
        /// <summary>
        /// Returns an empty string with isBlock false unless connectionName is non-empty and
        /// dbObjectType names an ObjectType member; isBlock is true only for ObjectType.Block.
        /// Exceptions are logged and also give an empty string.
        /// </summary>
        internal static string GetFSProviderSourceUri(string schemaName, string objectName, string dbObjectType, string connectionName, string sessionId, string connectionURI, out bool isBlock)
        {
            isBlock = false;
            String result = String.Empty;
            try
            {
                string sourceUri = "oracle";
                // without a connection (attach, a launch without entryScript) there is no URI the client could open
                if (!string.IsNullOrEmpty(connectionName) && Enum.TryParse(typeof(ObjectType), dbObjectType, out object objType))
                {
                    ObjectType type = (ObjectType)objType;
                    isBlock = (type == ObjectType.Block);
                    // The query carries the numeric ObjectType value, which GetQueryParameters
                    // reads with Int32.Parse and casts back, while the path keeps the type name as
                    // passed.
                    int objCode = (int)type;
                    result = $"{sourceUri}:///{connectionName}/{dbObjectType}/{schemaName}/{objectName}.plsql?sessionId={sessionId}&connectionUri={connectionURI}&schemaname={schemaName}&objectname={objectName}&objectType={objCode}&connectionname={connectionName}";
                }
            }
            catch (Exception ex)
            {
                Logger.Log("Error on creating FSProvider uri");
                Logger.Log(ex, nameof(GetFSProviderSourceUri));
            }
            return result;
        }
        /// <summary>
        /// Decodes the URI, matches the fixed parameter sequence and builds UriQueryParameters.
        /// Returns null for empty input, for no match, or when a step throws, such as a non-numeric
        /// objectType; the error is logged.
        /// </summary>
        internal static UriQueryParameters GetQueryParameters(string uri)
        {
            UriQueryParameters result = null;
            try
            {
                if (!string.IsNullOrEmpty(uri))
                {
                    string uriString = WebUtility.UrlDecode(uri);
                    // Keys must appear in exactly this order, as GetFSProviderSourceUri writes
                    // them. Each greedy group runs to the last place the next key still matches,
                    // and connectionname takes the rest of the string.
                    Regex regex = new Regex("sessionId=(?<sessionId>.*)&connectionUri=(?<connectionUri>.*)&schemaname=(?<schemaname>.*)&objectname=(?<objectname>.*)&objectType=(?<objectType>.*)&connectionname=(?<connectionname>.*)");
                    var match = regex.Match(uriString);
                    if (match.Success)
                    {
                        int code = Int32.Parse(match.Groups["objectType"].Value);
                        ObjectType objectType = (ObjectType)code;

                        // This is because we dont know if its a compile for debug or not. Hence we need to convert it to generic types.
                        if (objectType == ObjectType.DebugTrigger ||
                                objectType == ObjectType.DebugNewTrigger ||
                                objectType == ObjectType.DebugUpdateTrigger ||
                                objectType == ObjectType.DebugDeleteTrigger)
                        {
                            objectType = ObjectType.Trigger;
                        }

                        string objectTypeString = objectType.ToString();
                        string schemaname = match.Groups["schemaname"].Value;
                        string objectname = match.Groups["objectname"].Value;
                        string sessionid = match.Groups["sessionId"].Value;
                        string connectionuri = match.Groups["connectionUri"].Value;
                        string connectionname = match.Groups["connectionname"].Value;

                        result = new UriQueryParameters(sessionid, connectionuri, objectTypeString, code, schemaname, objectname, connectionname);
                    }
                }
            }
            catch(Exception ex)
            {
                Logger.Log("Error on parsing uri query parameters");
                Logger.Log(ex, nameof(GetQueryParameters));
            }
            return result;
        }
        /// <summary>
        /// Reads args as key and value pairs, with keys case-insensitive. It starts from logging
        /// on, level Information and a default file name; unknown keys are ignored and a later
        /// repeat of a key wins.
        /// </summary>
        internal static (bool enableLogging, LogLevel logLevel, string logFile) GetArgs(string[] args)
        {
            bool enableLogging = true;
            LogLevel logLevel = LogLevel.Information;
            string logFile = "WelvaRaPlsqlDebugger.log";

            try
            {
                if (args != null && args.Length > 0)
                {
                    // Stops one short of the end so args[i + 1] stays in range; a trailing key
                    // with no value is never read.
                    for (int i = 0; i < args.Length - 1; i++)
                    {
                        string arg = args[i];
                        string argValue = args[i + 1];
                        if(!string.IsNullOrEmpty(arg) && !string.IsNullOrEmpty(argValue))
                        {
                            arg = arg.ToLowerInvariant();
                            switch(arg)
                            {
                                case "-enablelogging":
                                    // TryParse sets enableLogging to false when the value is
                                    // neither true nor false, e.g. "yes".
                                    Boolean.TryParse(argValue, out enableLogging);
                                    break;
                                case "-loglevel":
                                    // A name that fails to parse, even ignoring case, sets
                                    // logLevel to default(LogLevel), not Information.
                                    Enum.TryParse<LogLevel>(argValue, true, out logLevel);
                                    break;
                                case "-logfile":
                                    logFile = argValue;
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                }
            }
            catch
            {
                ;
            }
            return (enableLogging, logLevel, logFile);
        }
        /// <summary>
        /// Matches a name followed by one or more parenthesized parts without nested parentheses:
        /// "arr(1)(2)" gives group 1 "arr" and group 2 "2", the last capture, while "arr" alone
        /// does not match.
        /// </summary>
        internal static Regex s_ArrayPattern = new Regex("^([^(]*)(?:\\(([^)]*)\\))+$", RegexOptions.Compiled | RegexOptions.Singleline);
        /// <summary>
        /// Finds each {text} with no braces inside: "a={x}, b={y}" yields "x" and "y", and "{}" is
        /// skipped.
        /// </summary>
        internal static Regex s_InterpolationPattern = new Regex("\\{([^{}]+)\\}", RegexOptions.Compiled | RegexOptions.Singleline);
    }
}
