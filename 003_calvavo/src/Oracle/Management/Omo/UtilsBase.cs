using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;

namespace Oracle.Management.Omo
{
    /// <summary>
    /// Identifier, version and type helpers shared by the tools.
    /// </summary>
    public class UtilsBase
    {
        private static readonly HashSet<string> ReservedWords = new HashSet<string>(StringComparer.Ordinal)
        {
            "ACCESS", "ADD", "ALL", "ALTER", "AND", "ANY", "AS", "ASC", "AUDIT", "BETWEEN", "BY", "CHAR", "CHECK",
            "CLUSTER", "COLUMN", "COMMENT", "COMPRESS", "CONNECT", "CREATE", "CURRENT", "DATE", "DECIMAL", "DEFAULT",
            "DELETE", "DESC", "DISTINCT", "DROP", "ELSE", "EXCLUSIVE", "EXISTS", "FILE", "FLOAT", "FOR", "FROM",
            "GRANT", "GROUP", "HAVING", "IDENTIFIED", "IMMEDIATE", "IN", "INCREMENT", "INDEX", "INITIAL", "INSERT",
            "INTEGER", "INTERSECT", "INTO", "IS", "LEVEL", "LIKE", "LOCK", "LONG", "MAXEXTENTS", "MINUS", "MLSLABEL",
            "MODE", "MODIFY", "NOAUDIT", "NOCOMPRESS", "NOT", "NOWAIT", "NULL", "NUMBER", "OF", "OFFLINE", "ON",
            "ONLINE", "OPTION", "OR", "ORDER", "PCTFREE", "PRIOR", "PUBLIC", "RAW", "RENAME", "RESOURCE", "REVOKE",
            "ROW", "ROWID", "ROWNUM", "ROWS", "SELECT", "SESSION", "SET", "SHARE", "SIZE", "SMALLINT", "START",
            "SUCCESSFUL", "SYNONYM", "SYSDATE", "TABLE", "THEN", "TO", "TRIGGER", "UID", "UNION", "UNIQUE", "UPDATE",
            "USER", "VALIDATE", "VALUES", "VARCHAR", "VARCHAR2", "VIEW", "WHENEVER", "WHERE", "WITH"
        };

        /// <summary>
        /// True when the name cannot stand unquoted: not an upper case letter first, characters other than
        /// A-Z, 0-9, _, $, #, or (unless ignoreReservedWords) a reserved word.
        /// </summary>
        public static bool IdentifierNeedsQuotes(string name, bool ignoreReservedWords = false)
        {
            if (string.IsNullOrEmpty(name))
                return false;
            if (!(name[0] >= 'A' && name[0] <= 'Z'))
                return true;
            if (name.Any(c => !((c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || c == '_' || c == '$' || c == '#')))
                return true;
            return !ignoreReservedWords && ReservedWords.Contains(name);
        }

        public static string AddQuotes(string name)
        {
            return "\"" + name + "\"";
        }

        /// <summary>
        /// Removes the double quotes around a name.
        /// </summary>
        public static string TrimIdentifier(string name)
        {
            if (name != null && name.Length >= 2 && name[0] == '"' && name[name.Length - 1] == '"')
                return name.Substring(1, name.Length - 2);
            return name;
        }

        /// <summary>
        /// The name as written in SQL: quoted when it needs quotes.
        /// </summary>
        public static string FormatIdentifier(string name)
        {
            if (string.IsNullOrEmpty(name) || name[0] == '"')
                return name;
            return IdentifierNeedsQuotes(name) ? AddQuotes(name) : name;
        }

        /// <summary>
        /// The name as the data dictionary keeps it: a quoted name without its quotes (kept when keepQuotes),
        /// an unquoted one in upper case when toUpper.
        /// </summary>
        public static string DBFormattedString(string name, bool keepQuotes, bool toUpper)
        {
            if (string.IsNullOrEmpty(name))
                return name;
            if (name.Length >= 2 && name[0] == '"' && name[name.Length - 1] == '"')
                return keepQuotes ? name : TrimIdentifier(name);
            return toUpper ? name.ToUpperInvariant() : name;
        }

        /// <summary>
        /// The release of a server version string such as "19.0.0.0.0" or "12.2.0.1.0".
        /// </summary>
        public static DatabaseVersion GetDBVersion(string serverVersion)
        {
            if (string.IsNullOrEmpty(serverVersion))
                return DatabaseVersion.Unknown;
            string[] parts = serverVersion.Trim().Split('.');
            if (!int.TryParse(parts[0], out int major))
                return DatabaseVersion.Unknown;
            int minor = parts.Length > 1 && int.TryParse(parts[1], out int m) ? m : 0;
            if (major >= 23) return DatabaseVersion.V23ai;
            if (major >= 21) return DatabaseVersion.V21c;
            if (major >= 19) return DatabaseVersion.V19c;
            if (major >= 18) return DatabaseVersion.V18c;
            if (major == 12) return minor >= 2 ? DatabaseVersion.V12cR2 : DatabaseVersion.V12c;
            if (major == 11) return minor >= 2 ? DatabaseVersion.V11gR2 : DatabaseVersion.V11g;
            return major == 10 ? DatabaseVersion.V10g : DatabaseVersion.Unknown;
        }

        /// <summary>
        /// The PL/SQL type of an Oracle type name (VARCHAR2, NUMBER, REF CURSOR ...) or of a .NET type name
        /// in upper case (STRING, DECIMAL, DATETIME ...); OTHER for user defined types, NONE for none.
        /// </summary>
        public static PLSQLType GetPLSQLType(string typeName)
        {
            if (string.IsNullOrWhiteSpace(typeName))
                return PLSQLType.NONE;
            string name = CommonUtils.GetDataType(typeName);
            switch (name)
            {
                case "VARCHAR2": case "VARCHAR": case "STRING": case "LONG VARCHAR": return PLSQLType.VARCHAR2;
                case "NVARCHAR2": return PLSQLType.NVARCHAR2;
                case "CHAR": case "CHARACTER": return PLSQLType.CHAR;
                case "NCHAR": return PLSQLType.NCHAR;
                case "NUMBER": case "DECIMAL": case "NUMERIC": case "FLOAT": case "INT16": case "INT64": case "BYTE": return PLSQLType.NUMBER;
                case "INTEGER": case "INT": case "SMALLINT": case "INT32": return PLSQLType.INTEGER;
                case "BINARY_INTEGER": case "NATURAL": case "POSITIVE": return PLSQLType.BINARY_INTEGER;
                case "PLS_INTEGER": return PLSQLType.PLS_INTEGER;
                case "BINARY_FLOAT": case "SINGLE": return PLSQLType.BINARY_FLOAT;
                case "BINARY_DOUBLE": case "DOUBLE": return PLSQLType.BINARY_DOUBLE;
                case "DATE": case "DATETIME": return PLSQLType.DATE;
                case "TIMESTAMP": case "DATETIMEOFFSET": return PLSQLType.TIMESTAMP;
                case "CLOB": return PLSQLType.CLOB;
                case "NCLOB": return PLSQLType.NCLOB;
                case "BLOB": case "BYTE[]": return PLSQLType.BLOB;
                case "RAW": case "LONG RAW": return PLSQLType.RAW;
                case "LONG": return PLSQLType.LONG;
                case "BOOLEAN": case "PL/SQL BOOLEAN": return PLSQLType.BOOLEAN;
                case "ROWID": case "UROWID": return PLSQLType.ROWID;
                case "REFCURSOR": return PLSQLType.REFCURSOR;
                case "SYS_REFCURSOR": return PLSQLType.SYS_REFCURSOR;
                case "RESULTSET": return PLSQLType.RESULTSET;
                default: return PLSQLType.OTHER;
            }
        }
    }

    /// <summary>
    /// Helpers on data type names.
    /// </summary>
    public class CommonUtils
    {
        /// <summary>
        /// The plain type of a declared type: upper case, without size or precision ("VARCHAR2(20)" is VARCHAR2,
        /// "TIMESTAMP(6) WITH TIME ZONE" is TIMESTAMP); "REF CURSOR" is REFCURSOR.
        /// </summary>
        public static string GetDataType(string dataType)
        {
            if (string.IsNullOrWhiteSpace(dataType))
                return dataType;
            string name = dataType.Trim().ToUpperInvariant();
            int paren = name.IndexOf('(');
            if (paren > 0)
                name = name.Substring(0, paren).Trim();
            if (name.StartsWith("TIMESTAMP", StringComparison.Ordinal))
                return "TIMESTAMP";
            return name == "REF CURSOR" ? "REFCURSOR" : name;
        }
    }

    /// <summary>
    /// The DbConnection extension methods of the tools.
    /// </summary>
    public static class DbConnectionExtensions
    {
        public static DatabaseVersion DBVersion(this DbConnection connection)
        {
            return UtilsBase.GetDBVersion(connection.ServerVersion);
        }

        /// <summary>
        /// The directory of the tnsnames.ora the connection was opened with (its TNS_ADMIN attribute).
        /// </summary>
        public static string TNSAdminLocation(this DbConnection connection, DbProvider provider)
        {
            return GetAttribute(connection, provider, "TNS_ADMIN");
        }

        /// <summary>
        /// The wallet directory the connection was opened with (its WALLET_LOCATION attribute).
        /// </summary>
        public static string WalletLocation(this DbConnection connection, DbProvider provider)
        {
            return GetAttribute(connection, provider, "WALLET_LOCATION");
        }

        private static string GetAttribute(DbConnection connection, DbProvider provider, string key)
        {
            DbConnectionStringBuilder builder = provider.CreateDbProviderConnectionStringBuilder(connection.ConnectionString);
            return builder.TryGetValue(key, out object value) ? value as string : null;
        }
    }
}
