// Stand-in for the Oracle managed data access driver (not the real thing): its command and data reader.
// Rows come from SQLite with the .NET types an Oracle driver gives: NUMBER as decimal, DATE as DateTime.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace OracleDb.Provider
{
    public sealed class OracleCommand : DbCommand
    {
        readonly OracleParameterCollection _parameters = new();
        public override string CommandText { get; set; } = "";
        public override int CommandTimeout { get; set; }
        public override CommandType CommandType { get; set; } = CommandType.Text;
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }
        protected override DbConnection DbConnection { get; set; }
        protected override DbParameterCollection DbParameterCollection => _parameters;
        protected override DbTransaction DbTransaction { get; set; }
        public bool BindByName { get; set; }
        public int InitialLOBFetchSize { get; set; }
        public int InitialLONGFetchSize { get; set; }
        internal IEnumerable<OracleParameter> Binds => _parameters.Items;
        internal OracleConnection OracleConnection => (DbConnection as OracleConnection) ?? throw new InvalidOperationException("Connection property has not been initialized.");

        public override void Cancel() => OracleConnection.Cancel();
        public override int ExecuteNonQuery() => OracleConnection.ExecuteNonQuery(this);
        public override object ExecuteScalar()
        {
            using var r = ExecuteDbDataReader(CommandBehavior.Default);
            return r.Read() ? r.GetValue(0) : null;
        }
        public override void Prepare() { }
        protected override DbParameter CreateDbParameter() => new OracleParameter();
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) => OracleConnection.ExecuteReader(this);
    }

    public sealed class OracleDataReader : DbDataReader
    {
        enum Kind { Number, Date, Text, Raw }
        readonly SqliteDataReader _r;
        readonly SqliteCommand _cmd;
        readonly Kind[] _kinds;
        readonly string[] _decl;
        bool _first, _closed;
        readonly List<object[]> _rows = new();
        readonly string[] _names;
        object[] _row;
        int _next;

        readonly int _affected;

        internal OracleDataReader(SqliteCommand cmd, int? recordsAffected = null)
        {
            _cmd = cmd;
            _r = cmd.ExecuteReader();
            _first = _r.Read();
            _kinds = new Kind[_r.FieldCount];
            _decl = new string[_r.FieldCount];
            for (int i = 0; i < _kinds.Length; i++)
            {
                string d = _decl[i] = Regex.Replace(Declared(i) ?? (_first ? _r.GetDataTypeName(i) : ""), @"\s*([(),])\s*", "$1").ToUpperInvariant();
                if (d == "TEXT" && Regex.IsMatch(_r.GetString(i), @"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d$")) d = _decl[i] = "DATE";
                _kinds[i] = Regex.IsMatch(d, "CHAR|CLOB|TEXT|ROWID") ? Kind.Text : Regex.IsMatch(d, "DATE|TIMESTAMP") ? Kind.Date
                    : Regex.IsMatch(d, "BLOB|RAW") ? Kind.Raw : Regex.IsMatch(d, "NUM|INT|DEC|FLOAT|REAL|DOUBLE") ? Kind.Number : Kind.Text;
            }
            // the rows are fetched at once and the statement ends: a reader a tool leaves open holds no lock on the schema files
            _names = Enumerable.Range(0, _kinds.Length).Select(_r.GetName).ToArray();
            for (bool more = _first; more; more = _r.Read()) { var row = new object[_kinds.Length]; _r.GetValues(row); _rows.Add(row); }
            _affected = recordsAffected ?? _r.RecordsAffected;
            _r.Dispose();
        }

        /// <summary>The declared type (with size) of a column read straight from a table.</summary>
        string Declared(int i)
        {
            _schema ??= _r.GetSchemaTable();
            var row = _schema.Rows[i];
            if (row["BaseTableName"] is not string table || row["BaseColumnName"] is not string column) return null;
            using var c = new SqliteCommand("SELECT type FROM pragma_table_info($t, $s) WHERE name = $c", _cmd.Connection);
            c.Parameters.AddWithValue("$t", table);
            c.Parameters.AddWithValue("$s", row["BaseCatalogName"] as string ?? "main");
            c.Parameters.AddWithValue("$c", column);
            return c.ExecuteScalar() as string;
        }

        DataTable _schema;

        /// <summary>
        /// FetchSize is only stored here, because every row is read when the reader is made. The
        /// driver uses FetchSize as the number of bytes it fetches per round trip.
        /// </summary>
        public long FetchSize { get; set; }
        public override int FieldCount => _kinds.Length;
        public override bool HasRows => _first;
        public override bool IsClosed => _closed;
        public override int RecordsAffected => _affected;
        public override int Depth => 0;
        public override object this[int ordinal] => GetValue(ordinal);
        public override object this[string name] => GetValue(GetOrdinal(name));

        public override bool Read()
        {
            if (_closed || _next >= _rows.Count) return false;
            _row = _rows[_next++];
            return true;
        }

        /// <summary>
        /// Only one result set is served, so this always gives false. The driver's reader moves on
        /// to further result sets, such as implicit results returned by PL/SQL.
        /// </summary>
        public override bool NextResult() => false;
        public override void Close() { if (_closed) return; _closed = true; _cmd.Dispose(); }
        protected override void Dispose(bool disposing) { if (disposing) Close(); base.Dispose(disposing); }

        public override string GetName(int ordinal) => _names[ordinal];
        public override int GetOrdinal(string name)
        {
            for (int i = 0; i < FieldCount; i++) if (string.Equals(_names[i], name, StringComparison.OrdinalIgnoreCase)) return i;
            throw new IndexOutOfRangeException(name);
        }
        public override string GetDataTypeName(int ordinal) => _kinds[ordinal] switch { Kind.Number => "Decimal", Kind.Date => "Date", Kind.Raw => "Raw", _ => "Varchar2" };
        public override Type GetFieldType(int ordinal) => _kinds[ordinal] switch { Kind.Number => typeof(decimal), Kind.Date => typeof(DateTime), Kind.Raw => typeof(byte[]), _ => typeof(string) };

        public override object GetValue(int ordinal)
        {
            if (IsDBNull(ordinal)) return DBNull.Value;
            object v = _row[ordinal];
            switch (_kinds[ordinal])
            {
                case Kind.Number: return v is string s ? decimal.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture) : Convert.ToDecimal(v, CultureInfo.InvariantCulture);
                case Kind.Date: return v is string t ? DateTime.Parse(t, CultureInfo.InvariantCulture) : v;
                case Kind.Raw: return v is byte[] ? v : Convert.FromHexString(Convert.ToString(v, CultureInfo.InvariantCulture));
                default: return v is byte[] b ? Convert.ToHexString(b) : Convert.ToString(v, CultureInfo.InvariantCulture);
            }
        }

        public override int GetValues(object[] values)
        {
            int n = Math.Min(values.Length, FieldCount);
            for (int i = 0; i < n; i++) values[i] = GetValue(i);
            return n;
        }

        public override bool IsDBNull(int ordinal) => _row[ordinal] is DBNull;
        public override bool GetBoolean(int ordinal) => Convert.ToBoolean(GetValue(ordinal));
        public override byte GetByte(int ordinal) => Convert.ToByte(GetValue(ordinal));
        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length)
        {
            var b = (byte[])GetValue(ordinal);
            if (buffer == null) return b.Length;
            int n = (int)Math.Max(0, Math.Min(length, b.Length - dataOffset));
            Array.Copy(b, dataOffset, buffer, bufferOffset, n);
            return n;
        }
        public override char GetChar(int ordinal) => GetString(ordinal)[0];
        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length)
        {
            var s = GetString(ordinal);
            if (buffer == null) return s.Length;
            int n = (int)Math.Max(0, Math.Min(length, s.Length - dataOffset));
            s.CopyTo((int)dataOffset, buffer, bufferOffset, n);
            return n;
        }
        public override DateTime GetDateTime(int ordinal) => Convert.ToDateTime(GetValue(ordinal), CultureInfo.InvariantCulture);
        public override decimal GetDecimal(int ordinal) => Convert.ToDecimal(GetValue(ordinal), CultureInfo.InvariantCulture);
        public override double GetDouble(int ordinal) => Convert.ToDouble(GetValue(ordinal), CultureInfo.InvariantCulture);
        public override float GetFloat(int ordinal) => Convert.ToSingle(GetValue(ordinal), CultureInfo.InvariantCulture);
        public override Guid GetGuid(int ordinal) => Guid.Parse(GetString(ordinal));
        public override short GetInt16(int ordinal) => Convert.ToInt16(GetValue(ordinal), CultureInfo.InvariantCulture);
        public override int GetInt32(int ordinal) => Convert.ToInt32(GetValue(ordinal), CultureInfo.InvariantCulture);
        public override long GetInt64(int ordinal) => Convert.ToInt64(GetValue(ordinal), CultureInfo.InvariantCulture);
        public override string GetString(int ordinal) => Convert.ToString(GetValue(ordinal), CultureInfo.InvariantCulture);
        public override IEnumerator GetEnumerator() => new DbEnumerator(this);

        /// <summary>The driver's schema table: sizes, precision and scale from the declared column types.</summary>
        public override DataTable GetSchemaTable()
        {
            var t = new DataTable("SchemaTable");
            foreach (var (name, type) in new[] { ("ColumnName", typeof(string)), ("ColumnOrdinal", typeof(int)), ("ColumnSize", typeof(int)), ("NumericPrecision", typeof(short)),
                ("NumericScale", typeof(short)), ("DataType", typeof(Type)), ("ProviderType", typeof(object)), ("AllowDBNull", typeof(bool)), ("IsUnique", typeof(bool)),
                ("IsKey", typeof(bool)), ("IsRowID", typeof(bool)), ("IsByteSemantic", typeof(bool)), ("BaseColumnName", typeof(string)) })
                t.Columns.Add(name, type);
            for (int i = 0; i < FieldCount; i++)
            {
                var m = Regex.Match(_decl[i], @"\((\d+)(?:\s*,\s*(\d+))?");
                int? p = m.Success ? int.Parse(m.Groups[1].Value) : null;
                int? s = m.Groups[2].Success ? int.Parse(m.Groups[2].Value) : null;
                int size = _kinds[i] switch { Kind.Number => 22, Kind.Date => 7, _ => p ?? 4000 };
                var provider = _kinds[i] switch
                {
                    Kind.Number => OracleDbType.Decimal, Kind.Raw => _decl[i].Contains("BLOB") ? OracleDbType.Blob : OracleDbType.Raw,
                    Kind.Date => _decl[i].Contains("TIMESTAMP") ? OracleDbType.TimeStamp : OracleDbType.Date,
                    _ => _decl[i].Contains("CLOB") ? OracleDbType.Clob : _decl[i].StartsWith("CHAR") ? OracleDbType.Char : OracleDbType.Varchar2
                };
                // AllowDBNull is always true here, and IsKey, IsUnique and IsRowID are always
                // false, whatever the column. The table also lacks the driver's BaseSchemaName and
                // BaseTableName columns. The driver reports nullability from the column's
                // definition.
                t.Rows.Add(GetName(i), i, size, _kinds[i] == Kind.Number && p.HasValue ? (object)(short)p.Value : DBNull.Value,
                    _kinds[i] == Kind.Number && p.HasValue ? (object)(short)(s ?? 0) : DBNull.Value, GetFieldType(i), provider, true, false, false, false,
                    _kinds[i] == Kind.Text && !_decl[i].Contains("CHAR)"), GetName(i));
            }
            return t;
        }
    }
}
