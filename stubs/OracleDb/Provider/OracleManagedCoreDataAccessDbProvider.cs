// Stand-in for the Oracle managed data access driver (not the real thing): the DbProvider that the language
// server loads from ObriVan.dll, its parameters, errors, type names and the tnsnames.ora reader. Connections
// hand on to SQLite (see OracleConnection.cs).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Oracle.Management.Omo;
using OracleDb.Provider;

namespace Oracle.Tools.Shared.DbProviders.Contracts
{
    public class OracleManagedCoreDataAccessDbProvider : DbProvider
    {
        public override DbConnection CreateDbProviderConnection() => new OracleConnection();

        public override DbConnection CreateDbProviderConnection(string connectionString, string tnsAdmin, string walletLocation) =>
            new OracleConnection(WithLocations(connectionString, tnsAdmin, walletLocation).ConnectionString);

        public override DbConnection CreateDbProviderConnection(string connectionString, NetworkCredential credential, string tnsAdmin, string walletLocation)
        {
            var b = WithLocations(connectionString, tnsAdmin, walletLocation);
            if (credential != null) { b["USER ID"] = credential.UserName; b["PASSWORD"] = credential.Password; }
            return new OracleConnection(b.ConnectionString);
        }

        static DbConnectionStringBuilder WithLocations(string connectionString, string tnsAdmin, string walletLocation)
        {
            var b = new DbConnectionStringBuilder { ConnectionString = connectionString ?? "" };
            if (!string.IsNullOrEmpty(tnsAdmin)) b["TNS_ADMIN"] = tnsAdmin;
            if (!string.IsNullOrEmpty(walletLocation)) b["WALLET_LOCATION"] = walletLocation;
            return b;
        }

        public override DbConnectionStringBuilder CreateDbProviderConnectionStringBuilder(string connectionString) =>
            new OracleConnectionStringBuilder { ConnectionString = connectionString ?? "" };

        /// <summary>As the driver's builder, it knows its keywords: those the string leaves out are listed and read as empty.</summary>
        sealed class OracleConnectionStringBuilder : DbConnectionStringBuilder
        {
            /// <summary>
            /// Only these six keywords are known and read as empty when unset, whereas the driver's
            /// own builder knows many more, such as Pooling and Connection Timeout.
            /// </summary>
            static readonly string[] Keywords = { "USER ID", "PASSWORD", "DATA SOURCE", "DBA PRIVILEGE", "PROXY USER ID", "PROXY PASSWORD" };
            public override ICollection Keys => base.Keys.Cast<string>().Union(Keywords, StringComparer.OrdinalIgnoreCase).ToList();
            public override object this[string keyword]
            {
                get => ContainsKey(keyword) || !Keywords.Contains(keyword, StringComparer.OrdinalIgnoreCase) ? base[keyword] : "";
                set => base[keyword] = value;
            }
        }

        public override Dictionary<string, string> GetDbProviderDataSources(string tnsnamesFile) => TnsNames.Parse(tnsnamesFile);

        public override void SetDbProviderConnectionInfoMessageHandler(DbConnection connection, IOracleDbProviderNotify notify) => ((OracleConnection)connection).Notify = notify;

        public override int GetDbProviderExceptionNumber(Exception ex) => ex is OracleException o ? o.Number : -1;

        public override void GetDBMSOutPut(ArrayList outputLines, DbConnection connection) => outputLines.AddRange(((OracleConnection)connection).TakeOutput());

        public override DbCommand CreateDbProviderCommand() => new OracleCommand();

        public override void SetDbProviderCommandInitialLOBFetchSize(DbCommand command, int size) => ((OracleCommand)command).InitialLOBFetchSize = size;

        public override void SetDbProviderCommandInitialLongFetchSize(DbCommand command, int size) => ((OracleCommand)command).InitialLONGFetchSize = size;

        public override int GetDbProviderCommandInitialLOBFetchSize(DbCommand command) => ((OracleCommand)command).InitialLOBFetchSize;

        public override void SetDbProviderCommandBindByName(DbCommand command, bool bindByName) => ((OracleCommand)command).BindByName = bindByName;

        public override void SetFetchSize(DbDataReader reader, long fetchSize) => ((OracleDataReader)reader).FetchSize = fetchSize;

        /// <summary>The plain runner has no DBMS_SQL.RETURN_RESULT: a run returns no implicit result sets.</summary>
        public override List<object> GetDbProviderImplicitRefCursors(DbCommand command) => new List<object>();

        public override DbDataReader GetDataReaderFromRefCursor(object refCursor) => refCursor as DbDataReader;

        public override string GetProviderDbTypeName(object providerType) => providerType?.ToString();

        public override object GetProviderDbType(string typeName) => typeName switch
        {
            "Int16" or "Int32" => OracleDbType.Int32,
            "Int64" => OracleDbType.Int64,
            "Decimal" => OracleDbType.Decimal,
            "Double" => OracleDbType.BinaryDouble,
            "Single" => OracleDbType.BinaryFloat,
            "DateTime" => OracleDbType.Date,
            "Byte[]" => OracleDbType.Raw,
            _ => OracleDbType.Varchar2
        };

        public override object GetProviderDbType(PLSQLType type) => OracleParameter.TypeOf(type);

        public override string GetParameterProviderDbTypeName(DbParameter parameter) => ((OracleParameter)parameter).OracleDbType.ToString();

        public override DbParameter GetODPParamFromOmoParam(CodeObjectParameterBase parameter) => new OracleParameter
        {
            ParameterName = parameter.Name,
            OracleDbType = OracleParameter.TypeOf(UtilsBase.GetPLSQLType(parameter.DataType)),
            Direction = parameter.DbDirection
        };
    }
}

namespace OracleDb.Provider
{
    /// <summary>The driver's type names (the ProviderType of schema tables and parameters).</summary>
    public enum OracleDbType { Varchar2, Char, Clob, Decimal, Int32, Int64, BinaryDouble, BinaryFloat, Date, TimeStamp, Blob, Raw, RefCursor, Boolean }

    /// <summary>A database error: Number is the ORA- number, the message starts with "ORA-nnnnn: ".</summary>
    public sealed class OracleException : DbException
    {
        public int Number { get; }
        public OracleException(int number, string message) : base(message.StartsWith("ORA-") ? message : $"ORA-{number:D5}: {message}", number) { Number = number; }
    }

    public sealed class OracleParameter : DbParameter
    {
        OracleDbType _type = OracleDbType.Varchar2;
        public OracleDbType OracleDbType { get => _type; set { _type = value; } }
        public override DbType DbType
        {
            get => _type switch
            {
                OracleDbType.Decimal => DbType.Decimal, OracleDbType.Int32 => DbType.Int32, OracleDbType.Int64 => DbType.Int64,
                OracleDbType.BinaryDouble => DbType.Double, OracleDbType.BinaryFloat => DbType.Single, OracleDbType.Date or OracleDbType.TimeStamp => DbType.DateTime,
                OracleDbType.Blob or OracleDbType.Raw => DbType.Binary, OracleDbType.Boolean => DbType.Boolean, OracleDbType.RefCursor => DbType.Object, _ => DbType.String
            };
            set => _type = value switch
            {
                DbType.Decimal or DbType.Currency or DbType.VarNumeric => OracleDbType.Decimal, DbType.Int16 or DbType.Int32 or DbType.Byte => OracleDbType.Int32,
                DbType.Int64 => OracleDbType.Int64, DbType.Double => OracleDbType.BinaryDouble, DbType.Single => OracleDbType.BinaryFloat,
                DbType.Date or DbType.DateTime or DbType.DateTime2 => OracleDbType.Date, DbType.Binary => OracleDbType.Raw, DbType.Boolean => OracleDbType.Boolean, _ => OracleDbType.Varchar2
            };
        }
        public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;
        public override bool IsNullable { get; set; } = true;
        public override string ParameterName { get; set; } = "";
        public override int Size { get; set; }
        public override string SourceColumn { get; set; } = "";
        public override bool SourceColumnNullMapping { get; set; }
        public override object Value { get; set; }
        public override void ResetDbType() => _type = OracleDbType.Varchar2;

        internal static OracleDbType TypeOf(PLSQLType t) => t switch
        {
            PLSQLType.NUMBER or PLSQLType.INTEGER or PLSQLType.BINARY_INTEGER or PLSQLType.PLS_INTEGER => OracleDbType.Decimal,
            PLSQLType.BINARY_DOUBLE => OracleDbType.BinaryDouble, PLSQLType.BINARY_FLOAT => OracleDbType.BinaryFloat,
            PLSQLType.DATE => OracleDbType.Date, PLSQLType.TIMESTAMP => OracleDbType.TimeStamp, PLSQLType.CLOB or PLSQLType.NCLOB => OracleDbType.Clob,
            PLSQLType.BLOB => OracleDbType.Blob, PLSQLType.RAW => OracleDbType.Raw, PLSQLType.CHAR or PLSQLType.NCHAR => OracleDbType.Char,
            PLSQLType.REFCURSOR or PLSQLType.SYS_REFCURSOR => OracleDbType.RefCursor, PLSQLType.BOOLEAN => OracleDbType.Boolean, _ => OracleDbType.Varchar2
        };
    }

    public sealed class OracleParameterCollection : DbParameterCollection
    {
        readonly List<OracleParameter> _items = new();
        public override int Count => _items.Count;
        public override object SyncRoot => _items;
        public override int Add(object value) { _items.Add((OracleParameter)value); return _items.Count - 1; }
        public override void AddRange(Array values) { foreach (var v in values) Add(v); }
        public override void Clear() => _items.Clear();
        public override bool Contains(object value) => _items.Contains(value);
        public override bool Contains(string value) => IndexOf(value) >= 0;
        public override void CopyTo(Array array, int index) => ((ICollection)_items).CopyTo(array, index);
        public override IEnumerator GetEnumerator() => _items.GetEnumerator();
        public override int IndexOf(object value) => _items.IndexOf((OracleParameter)value);
        public override int IndexOf(string parameterName) => _items.FindIndex(p => OracleConnection.Name(p.ParameterName) == OracleConnection.Name(parameterName));
        public override void Insert(int index, object value) => _items.Insert(index, (OracleParameter)value);
        public override void Remove(object value) => _items.Remove((OracleParameter)value);
        public override void RemoveAt(int index) => _items.RemoveAt(index);
        public override void RemoveAt(string parameterName) => _items.RemoveAt(IndexOf(parameterName));
        protected override DbParameter GetParameter(int index) => _items[index];
        protected override DbParameter GetParameter(string parameterName) => _items[IndexOf(parameterName)];
        protected override void SetParameter(int index, DbParameter value) => _items[index] = (OracleParameter)value;
        protected override void SetParameter(string parameterName, DbParameter value) => _items[IndexOf(parameterName)] = (OracleParameter)value;
        internal IEnumerable<OracleParameter> Items => _items;
    }

    /// <summary>Reads tnsnames.ora: each net service name (or several, comma separated) with its connect descriptor.</summary>
    public static class TnsNames
    {
        public static Dictionary<string, string> Parse(string file)
        {
            var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (!File.Exists(file)) return result;
            string text = string.Join("\n", File.ReadAllLines(file).Select(l => l.IndexOf('#') is int h && h >= 0 ? l[..h] : l));
            int i = 0;
            while (i < text.Length)
            {
                int eq = text.IndexOf('=', i);
                if (eq < 0) break;
                string names = text[i..eq];
                int j = eq + 1;
                while (j < text.Length && char.IsWhiteSpace(text[j])) j++;
                int start = j;
                if (j < text.Length && text[j] == '(')
                {
                    for (int depth = 0; j < text.Length; j++)
                    {
                        if (text[j] == '(') depth++;
                        else if (text[j] == ')' && --depth == 0) { j++; break; }
                    }
                }
                else while (j < text.Length && text[j] != '\n') j++;
                string value = Regex.Replace(text[start..j], @"\s+", "");
                // A name starting with IFILE is dropped and its file is never read, whereas in
                // tnsnames.ora an IFILE entry names another file whose entries count as well.
                foreach (string name in names.Split(',').Select(n => n.Trim()).Where(n => n.Length > 0 && !n.StartsWith("IFILE", StringComparison.OrdinalIgnoreCase)))
                    result[name] = value;
                i = j;
            }
            return result;
        }

        /// <summary>
        /// The database folder a data source names: a folder path, a folder in TNS_ADMIN, or a net service name
        /// of TNS_ADMIN/tnsnames.ora whose SERVICE_NAME (or SID) is such a folder; null when none is found.
        /// </summary>
        public static string Resolve(string dataSource, string tnsAdmin)
        {
            if (string.IsNullOrWhiteSpace(dataSource)) return null;
            if (Directory.Exists(dataSource)) return Path.GetFullPath(dataSource);
            if (string.IsNullOrEmpty(tnsAdmin)) return null;
            if (Directory.Exists(Path.Combine(tnsAdmin, dataSource))) return Path.GetFullPath(Path.Combine(tnsAdmin, dataSource));
            if (!Parse(Path.Combine(tnsAdmin, "tnsnames.ora")).TryGetValue(dataSource, out string descriptor)) return null;
            var m = Regex.Match(descriptor, @"\((SERVICE_NAME|SID)=([^)]+)\)", RegexOptions.IgnoreCase);
            if (!m.Success) return null;
            string folder = Path.Combine(tnsAdmin, m.Groups[2].Value);
            return Directory.Exists(folder) ? Path.GetFullPath(folder) : null;
        }
    }
}
