// Stand-in for an Oracle database session (not the real thing): a data source names a database folder; each
// schema is a SQLite file <SCHEMA>.db there, made from the script <SCHEMA>.sql when missing, attached under the
// schema's name. The session turns the Oracle SQL the tools send into SQLite (DUAL, SYS_CONTEXT('USERENV', ...),
// ROWNUM limits, sequences, :binds), keeps PL/SQL unit sources, and runs PL/SQL with the plain runner (Plsql/).
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;
using Oracle.Management.Omo;
using OracleDb.Debugger;
using OracleDb.Plsql;

namespace OracleDb.Provider
{
    public sealed partial class OracleConnection : DbConnection, IPlsqlSqlHost, IPlsqlUnitResolver, IPlsqlSchemaHost
    {
        const string DateFormat = "yyyy-MM-dd HH:mm:ss";
        static readonly string[] UnitKinds = { "PROCEDURE", "FUNCTION", "PACKAGE", "TRIGGER", "TYPE" };
        string _connectionString = "";
        SqliteConnection _db;
        readonly List<string> _output = new();
        readonly Dictionary<string, string> _schemas = new(StringComparer.OrdinalIgnoreCase);
        bool _outputEnabled, _plsqlDebug, _dictionaryStale = true;
        int _optimizeLevel = 2;
        JdwpDebuggee _debuggee;

        public OracleConnection() { }
        public OracleConnection(string connectionString) { ConnectionString = connectionString; }

        internal IOracleDbProviderNotify Notify { get; set; }
        internal string User { get; private set; }
        internal string CurrentSchema { get; private set; }
        internal string Folder { get; private set; }
        internal IEnumerable<string> Schemas => _schemas.Keys;
        internal SqliteConnection Db => _db;

        public override string ConnectionString { get => _connectionString; set => _connectionString = value ?? ""; }
        public override string Database => CurrentSchema;
        public override string DataSource => new DbConnectionStringBuilder { ConnectionString = _connectionString }.TryGetValue("DATA SOURCE", out var ds) ? ds as string : null;
        /// <summary>
        /// A fixed version string; the real provider reports the version the server sends.
        /// </summary>
        public override string ServerVersion => "19.0.0.0.0";
        public override ConnectionState State => _db == null ? ConnectionState.Closed : ConnectionState.Open;
        public override void ChangeDatabase(string databaseName) => SetCurrentSchema(databaseName);
        /// <summary>
        /// BeginTransaction throws NotSupportedException here, whereas the real provider starts a
        /// database transaction.
        /// </summary>
        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) => throw new NotSupportedException();
        protected override DbCommand CreateDbCommand() => new OracleCommand { Connection = this };

        /// <summary>An unquoted name in upper case, a quoted one as written.</summary>
        internal static string Name(string name)
        {
            name = (name ?? "").Trim().TrimStart(':');
            return name.Length > 1 && name[0] == '"' ? name.Trim('"') : name.ToUpperInvariant();
        }

        public override void Open()
        {
            if (_db != null) return;
            var b = new DbConnectionStringBuilder { ConnectionString = _connectionString };
            string tnsAdmin = b.TryGetValue("TNS_ADMIN", out var ta) ? ta as string : Environment.GetEnvironmentVariable("TNS_ADMIN");
            Folder = TnsNames.Resolve(DataSource, tnsAdmin) ?? throw new OracleException(12154, "TNS:could not resolve the connect identifier specified");
            _schemas.Clear();
            foreach (string f in Directory.GetFiles(Folder, "*.db").Concat(Directory.GetFiles(Folder, "*.sql")))
                _schemas[Path.GetFileNameWithoutExtension(f).ToUpperInvariant()] = Path.Combine(Folder, Path.GetFileNameWithoutExtension(f).ToUpperInvariant() + ".db");
            User = Name(b.TryGetValue("USER ID", out var u) ? u as string : null);
            if (!_schemas.ContainsKey(User)) throw new OracleException(1017, "invalid username/password; logon denied");
            var fresh = _schemas.Where(s => !File.Exists(s.Value)).Select(s => s.Key).ToList();
            _db = new SqliteConnection("Data Source=:memory:");
            _db.Open();
            RegisterFunctions();
            CurrentSchema = User;
            Attach();
            foreach (string schema in fresh.Where(s => File.Exists(Path.Combine(Folder, s + ".sql"))))
                RunScript(File.ReadAllText(Path.Combine(Folder, schema + ".sql")), schema);
            if (Password(User) != (b.TryGetValue("PASSWORD", out var p) ? p as string : null)) { Close(); throw new OracleException(1017, "invalid username/password; logon denied"); }
        }

        public override void Close()
        {
            _debuggee?.Dispose();
            _debuggee = null;
            _db?.Dispose();
            _db = null;
        }

        internal void Cancel() { }

        internal List<string> TakeOutput()
        {
            var lines = new List<string>(_output);
            _output.Clear();
            return lines;
        }

        /// <summary>Attaches every schema file, the current schema first, so that unqualified names resolve to it.</summary>
        void Attach()
        {
            var attached = new List<string>();
            using (var c = new SqliteCommand("PRAGMA database_list", _db))
            using (var r = c.ExecuteReader())
                while (r.Read()) if (r.GetString(1) != "main" && r.GetString(1) != "temp") attached.Add(r.GetString(1));
            foreach (string a in attached) Sqlite($"DETACH DATABASE \"{a}\"");
            foreach (string s in _schemas.Keys.OrderBy(s => s == CurrentSchema ? 0 : 1).ThenBy(s => s))
            {
                using (var c = new SqliteCommand($"ATTACH DATABASE $f AS \"{s}\"", _db)) { c.Parameters.AddWithValue("$f", _schemas[s]); c.ExecuteNonQuery(); }
                Sqlite($"CREATE TABLE IF NOT EXISTS \"{s}\"._ORA_OBJECTS (NAME TEXT, TYPE TEXT, SOURCE TEXT, CREATED TEXT, LAST_DDL_TIME TEXT, DEBUG INTEGER, OPTIMIZE_LEVEL INTEGER DEFAULT 2, PRIMARY KEY (NAME, TYPE))");
                Sqlite($"CREATE TABLE IF NOT EXISTS \"{s}\"._ORA_SEQUENCES (NAME TEXT PRIMARY KEY, LAST_NUMBER INTEGER, INCREMENT_BY INTEGER, MIN_VALUE INTEGER)");
                Sqlite($"CREATE TABLE IF NOT EXISTS \"{s}\"._ORA_SYNONYMS (NAME TEXT PRIMARY KEY, TABLE_OWNER TEXT, TABLE_NAME TEXT)");
                Sqlite($"CREATE TABLE IF NOT EXISTS \"{s}\"._ORA_PUBLIC_SYNONYMS (NAME TEXT PRIMARY KEY, TABLE_OWNER TEXT, TABLE_NAME TEXT)");
                Sqlite($"CREATE TABLE IF NOT EXISTS \"{s}\"._ORA_PASSWORD (PASSWORD TEXT)");
            }
            _dictionaryStale = true;
        }

        void SetCurrentSchema(string schema)
        {
            schema = Name(schema);
            if (!_schemas.ContainsKey(schema)) throw new OracleException(1435, "user does not exist");
            CurrentSchema = schema;
            Attach();
        }

        int Sqlite(string sql, IReadOnlyDictionary<string, object> binds = null)
        {
            using var c = new SqliteCommand(sql, _db);
            foreach (var kv in binds ?? new Dictionary<string, object>()) c.Parameters.AddWithValue(":" + kv.Key, kv.Value ?? DBNull.Value);
            return c.ExecuteNonQuery();
        }

        void RegisterFunctions()
        {
            _db.CreateFunction("NVL", (object a, object b) => a ?? b);
            _db.CreateFunction("NVL2", (object a, object b, object c) => a != null ? b : c);
            _db.CreateFunction("TO_CHAR", (object a) => PlsqlRunner.ToText(a));
            _db.CreateFunction("TO_CHAR", (object a, string f) => a is string s && DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) ? d.ToString(NetFormat(f), CultureInfo.InvariantCulture) : PlsqlRunner.ToText(a));
            _db.CreateFunction("TO_NUMBER", (string a) => (object)double.Parse(a, CultureInfo.InvariantCulture));
            _db.CreateFunction("TO_DATE", (string a, string f) => DateTime.ParseExact(a, NetFormat(f), CultureInfo.InvariantCulture).ToString(DateFormat));
            _db.CreateFunction("TRUNC", (double a) => Math.Truncate(a));
            // For a negative a the result takes the sign of b, so MOD(-11, 4) gives 1 (-11 - 4 *
            // FLOOR(-2.75) = -11 + 12), whereas Oracle's MOD truncates and gives -3. With b zero
            // it gives a, as Oracle does.
            _db.CreateFunction("MOD", (double a, double b) => b == 0 ? a : a - b * Math.Floor(a / b));
            _db.CreateFunction("DECODE", (object[] a) => { for (int i = 1; i + 1 < a.Length; i += 2) if (Equals(a[0], a[i]) || a[0] is IConvertible && a[i] is IConvertible && Convert.ToString(a[0], CultureInfo.InvariantCulture) == Convert.ToString(a[i], CultureInfo.InvariantCulture)) return a[i + 1]; return a.Length % 2 == 0 ? a[^1] : null; });
            _db.CreateFunction("LPAD", (string s, long n, string p) => s == null ? null : s.Length >= n ? s[..(int)n] : (string.Concat(Enumerable.Repeat(p ?? " ", (int)n)) + s)[^(int)n..]);
            _db.CreateFunction("LPAD", (string s, long n) => s == null ? null : s.Length >= n ? s[..(int)n] : s.PadLeft((int)n));
            _db.CreateFunction("RPAD", (string s, long n, string p) => s == null ? null : s.Length >= n ? s[..(int)n] : (s + string.Concat(Enumerable.Repeat(p ?? " ", (int)n)))[..(int)n]);
            _db.CreateFunction("RPAD", (string s, long n) => s == null ? null : s.Length >= n ? s[..(int)n] : s.PadRight((int)n));
            _db.CreateFunction("INITCAP", (string s) => s == null ? null : Regex.Replace(s.ToLowerInvariant(), @"\b\w", m => m.Value.ToUpperInvariant()));
            _db.CreateFunction("CEIL", (double a) => Math.Ceiling(a));
            _db.CreateFunction("FLOOR", (double a) => Math.Floor(a));
            _db.CreateFunction("POWER", (double a, double b) => Math.Pow(a, b));
            _db.CreateFunction("ORA_NEXTVAL", (string owner, string name) => NextVal(owner, name));
            _db.CreateFunction("ORA_CURRVAL", (string owner, string name) => _currval.TryGetValue(owner + "." + name, out var v) ? v : throw new OracleException(8002, $"sequence {name}.CURRVAL is not yet defined in this session"));
        }

        static string NetFormat(string f) => Regex.Replace(f ?? "YYYY-MM-DD", "YYYY|MM|DD|HH24|MI|SS|MON", m => m.Value switch { "YYYY" => "yyyy", "MM" => "MM", "DD" => "dd", "HH24" => "HH", "MI" => "mm", "SS" => "ss", _ => "MMM" }, RegexOptions.IgnoreCase);

        readonly Dictionary<string, long> _currval = new();

        long NextVal(string owner, string name)
        {
            using var c = new SqliteCommand($"UPDATE \"{owner}\"._ORA_SEQUENCES SET LAST_NUMBER = LAST_NUMBER + INCREMENT_BY WHERE NAME = $n RETURNING LAST_NUMBER - INCREMENT_BY", _db);
            c.Parameters.AddWithValue("$n", name);
            object v = c.ExecuteScalar() ?? throw new OracleException(2289, "sequence does not exist");
            return _currval[owner + "." + name] = Convert.ToInt64(v);
        }

        #region Statements

        static List<Tok> Tokens(string text) => PlsqlLexer.Tokenize(text);

        internal int ExecuteNonQuery(OracleCommand cmd)
        {
            EnsureOpen();
            if (cmd.CommandType == CommandType.StoredProcedure) { CallUnit(cmd); return -1; }
            string text = cmd.CommandText.Trim();
            var t = Tokens(text);
            if (t.Count == 0) return 0;
            string w0 = t[0].Upper, w1 = t.Count > 1 ? t[1].Upper : "";
            if (w0 == "BEGIN" || w0 == "DECLARE") { RunBlock(text, cmd); return -1; }
            text = text.TrimEnd(';', ' ', '\r', '\n', '\t', '/');
            t = Tokens(text);
            switch (w0)
            {
                // These statements are accepted and do nothing. COMMIT therefore makes nothing
                // durable and ROLLBACK undoes nothing, unlike Oracle. Statements run through
                // SQLite without an open transaction take effect as they run.
                case "COMMIT": case "ROLLBACK": case "SAVEPOINT": case "GRANT": case "REVOKE": case "COMMENT": case "ANALYZE": return 0;
                case "ALTER" when w1 == "SESSION": AlterSession(t); return 0;
                case "ALTER" when w1 == "USER": AlterUser(t); return 0;
                case "ALTER" when UnitKinds.Contains(w1): AlterUnit(t); return 0;
                case "CREATE" when UnitKind(t) != null: CreateUnit(cmd.CommandText.Trim(), t); return 0;
                case "CREATE" when t.Any(x => x.Is("SEQUENCE")) || t.Any(x => x.Is("SYNONYM")): CreateSequenceOrSynonym(t); return 0;
                case "DROP" when UnitKinds.Contains(w1) || w1 == "SEQUENCE" || w1 == "SYNONYM" || w1 == "PUBLIC": DropObject(t); return 0;
                case "TRUNCATE": text = "DELETE FROM " + string.Join(" ", t.Skip(2).Select(x => x.Text)); break;
            }
            bool ddl = w0 == "CREATE" || w0 == "DROP" || w0 == "ALTER" || w0 == "RENAME";
            try
            {
                using var c = Translate(text, cmd.Binds, cmd.BindByName, ddl);
                int n = c.ExecuteNonQuery();
                if (ddl) RecordDdl(t);
                return ddl ? 0 : n;
            }
            catch (SqliteException e) { throw Ora(e); }
        }

        internal DbDataReader ExecuteReader(OracleCommand cmd)
        {
            EnsureOpen();
            var t = Tokens(cmd.CommandText);
            if (cmd.CommandType == CommandType.StoredProcedure || t.Count == 0 || !(t[0].Is("SELECT") || t[0].Is("WITH") || t[0].Is("(")))
            {
                int affected = ExecuteNonQuery(cmd);
                return new OracleDataReader(new SqliteCommand("SELECT 1 WHERE 0", _db), affected);
            }
            try { return new OracleDataReader(Translate(cmd.CommandText.Trim().TrimEnd(';'), cmd.Binds, cmd.BindByName, false)); }
            catch (SqliteException e) { throw Ora(e); }
        }

        void EnsureOpen()
        {
            if (_db == null) throw new InvalidOperationException("Connection must be open for this operation");
        }

        /// <summary>
        /// Only these SQLite messages map to a matching Oracle code. Every other failure becomes
        /// ORA-00900 carrying the SQLite text, where Oracle would raise its own specific error.
        /// </summary>
        static OracleException Ora(SqliteException e) =>
            e.Message.Contains("no such table") ? new OracleException(942, "table or view does not exist")
            : e.Message.Contains("no such column") ? new OracleException(904, $"\"{Regex.Match(e.Message, @"no such column: ([^']+)").Groups[1].Value.Trim()}\": invalid identifier")
            : e.Message.Contains("UNIQUE") || e.Message.Contains("PRIMARY KEY") ? new OracleException(1, "unique constraint violated")
            : e.Message.Contains("already exists") ? new OracleException(955, "name is already used by an existing object")
            : e.Message.Contains("FOREIGN KEY") ? new OracleException(2291, "integrity constraint violated - parent key not found")
            : e.Message.Contains("NOT NULL") ? new OracleException(1400, "cannot insert NULL")
            : new OracleException(900, "invalid SQL statement: " + Regex.Replace(e.Message, @"^SQLite Error \d+: '(.*)'\.$", "$1"));

        /// <summary>
        /// Oracle SQL to SQLite: unquoted names in upper case, DUAL, SYSDATE, USER, SYS_CONTEXT('USERENV', ...),
        /// DATE literals, sequence NEXTVAL/CURRVAL, MINUS, ROWNUM limits, new objects in the current schema;
        /// binds by name or by position.
        /// </summary>
        SqliteCommand Translate(string sql, IEnumerable<OracleParameter> parameters, bool bindByName, bool ddl)
        {
            var t = Tokens(sql);
            var sb = new StringBuilder();
            var c = new SqliteCommand { Connection = _db };
            var named = (parameters ?? Enumerable.Empty<OracleParameter>()).ToList();
            string limit = null;
            int position = 0, end = 0;
            void Emit(string text, int first, int last) { sb.Append(sql, end, t[first].Start - end).Append(text); end = t[last].End; }
            for (int i = 0; i < t.Count; i++)
            {
                Tok k = t[i];
                bool dot = i > 0 && t[i - 1].Is(".") || i + 1 < t.Count && t[i + 1].Is(".");
                string u = k.Upper;
                bool Next(int n, string w) => i + n < t.Count && t[i + n].Is(w);
                if (k.Is("FROM") && Next(1, "DUAL")) { Emit("", i, i + 1); i++; }
                else if (k.Is("SYSDATE") || k.Is("SYSTIMESTAMP")) Emit("(strftime('%Y-%m-%d %H:%M:%S', 'now', 'localtime'))", i, i);
                else if (k.Is("USER") && !dot) Emit(Quote(User), i, i);
                else if (k.Is("MINUS")) Emit("EXCEPT", i, i);
                else if ((k.Is("GREATEST") || k.Is("LEAST")) && Next(1, "(")) Emit(k.Is("GREATEST") ? "MAX" : "MIN", i, i);
                else if (k.Is("FETCH") && (Next(1, "FIRST") || Next(1, "NEXT")) && i + 4 < t.Count && t[i + 2].Kind == TokKind.Number && t[i + 4].Is("ONLY")) { limit = t[i + 2].Text; Emit("", i, i + 4); i += 4; }
                else if (k.Is("DATE") && i + 1 < t.Count && t[i + 1].Kind == TokKind.String) { Emit(Quote(t[i + 1].Text.Trim('\'') + " 00:00:00"), i, i + 1); i++; }
                else if (k.Is("SYS_CONTEXT") && Next(5, ")")) { Emit(Quote(UserEnv(t[i + 4].Text.Trim('\'').ToUpperInvariant())), i, i + 5); i += 5; }
                else if (Next(1, ".") && (Next(2, "NEXTVAL") || Next(2, "CURRVAL"))) { Emit($"ORA_{t[i + 2].Upper}({Quote(CurrentSchema)}, {Quote(Name(k.Text))})", i, i + 2); i += 2; }
                else if (Next(1, ".") && Next(3, ".") && (Next(4, "NEXTVAL") || Next(4, "CURRVAL"))) { Emit($"ORA_{t[i + 4].Upper}({Quote(Name(k.Text))}, {Quote(Name(t[i + 2].Text))})", i, i + 4); i += 4; }
                else if (k.Is("ROWNUM") && (Next(1, "<=") || Next(1, "<") || Next(1, "=")) && i + 2 < t.Count)
                {
                    string n = t[i + 2].Kind == TokKind.Number ? t[i + 2].Text : null;
                    // The limit is appended once, after the whole translated statement, so it
                    // applies after ORDER BY and to the outermost query. Oracle's ROWNUM instead
                    // filters rows of the query block where it stands, before that block is
                    // ordered. For example, WHERE ROWNUM <= 3 ORDER BY X gives the first three
                    // sorted rows here, but any three rows, then sorted, in Oracle.
                    limit = n == null ? Bind(c, t[i + 2], named, bindByName, ref position) : t[i + 1].Is("<") ? (long.Parse(n) - 1).ToString() : t[i + 1].Is("=") ? "1" : n;
                    Emit("1 = 1", i, i + 2);
                    i += 2;
                }
                else if (ddl && i > 0 && t[0].Is("CREATE") && (t[i - 1].Is("TABLE") || t[i - 1].Is("VIEW") || t[i - 1].Is("INDEX")) && !Next(1, ".") && !k.Is("IF"))
                    Emit($"\"{CurrentSchema}\"." + (k.Text.StartsWith("\"") ? k.Text : u), i, i);
                else if (k.Kind == TokKind.Bind) Emit(Bind(c, k, named, bindByName, ref position), i, i);
                else Emit(k.Kind == TokKind.Word && !k.Text.StartsWith("\"") ? u : k.Text, i, i);
            }
            RefreshDictionary();
            c.CommandText = sb.ToString() + (limit != null ? " LIMIT " + limit : "");
            return c;
        }

        static string Quote(string s) => s == null ? "NULL" : "'" + s.Replace("'", "''") + "'";

        /// <summary>A bind: by name (the parameter of that name) or by position (the next parameter).</summary>
        static string Bind(SqliteCommand c, Tok k, List<OracleParameter> parameters, bool bindByName, ref int position)
        {
            string name = Name(k.Text);
            OracleParameter p = bindByName || parameters.All(x => !string.IsNullOrEmpty(x.ParameterName) && !char.IsDigit(x.ParameterName.TrimStart(':')[0])) && parameters.Any(x => Name(x.ParameterName) == name)
                ? parameters.FirstOrDefault(x => Name(x.ParameterName) == name) : position < parameters.Count ? parameters[position] : null;
            position++;
            if (p == null) throw new OracleException(1008, "not all variables bound");
            string sqliteName = "$p" + c.Parameters.Count;
            c.Parameters.AddWithValue(sqliteName, ToSqlite(p.Value));
            return sqliteName;
        }

        internal static object ToSqlite(object v) => v switch
        {
            null or DBNull => DBNull.Value,
            decimal d => d == Math.Truncate(d) && Math.Abs(d) < long.MaxValue ? (object)(long)d : (double)d,
            DateTime dt => dt.ToString(DateFormat, CultureInfo.InvariantCulture),
            bool b => b ? 1L : 0L,
            int or short or byte => Convert.ToInt64(v),
            float f => (double)f,
            _ => v
        };

        string UserEnv(string parameter) => parameter switch
        {
            "CURRENT_SCHEMA" => CurrentSchema,
            "SESSION_USER" or "CURRENT_USER" => User,
            "CON_NAME" or "DB_NAME" or "INSTANCE_NAME" => Path.GetFileName(Folder).ToUpperInvariant(),
            "CURRENT_EDITION_NAME" => "ORA$BASE",
            "SERVICE_NAME" => DataSource,
            "LANGUAGE" => "AMERICAN_AMERICA.AL32UTF8",
            _ => null
        };

        void AlterSession(List<Tok> t)
        {
            int set = t.FindIndex(x => x.Is("SET"));
            for (int i = set + 1; i + 2 < t.Count; i += 3)
            {
                string value = t[i + 2].Text.Trim('\'');
                switch (t[i].Upper)
                {
                    case "CURRENT_SCHEMA": SetCurrentSchema(t[i + 2].Text); break;
                    case "PLSQL_DEBUG": _plsqlDebug = value.Equals("TRUE", StringComparison.OrdinalIgnoreCase); break;
                    case "PLSQL_OPTIMIZE_LEVEL": _optimizeLevel = int.Parse(value, CultureInfo.InvariantCulture); break;
                    case "CONTAINER":
                        if (!string.Equals(Name(value), Path.GetFileName(Folder), StringComparison.OrdinalIgnoreCase)) throw new OracleException(65011, "Pluggable database does not exist.");
                        break;
                    case "EDITION":
                        if (Name(value) != "ORA$BASE") throw new OracleException(38802, "edition does not exist");
                        break;
                }
            }
        }

        /// <summary>The password kept in the user's schema file (null when none is kept).</summary>
        string Password(string user)
        {
            using var c = new SqliteCommand($"SELECT PASSWORD FROM \"{user}\"._ORA_PASSWORD", _db);
            return c.ExecuteScalar() as string;
        }

        /// <summary>ALTER USER name IDENTIFIED BY password [REPLACE old]: passwords are case-sensitive, quoted or not.</summary>
        void AlterUser(List<Tok> t)
        {
            string user = Name(t[2].Text);
            string Word(string after) { int i = t.FindIndex(x => x.Is(after)); return i >= 0 && i + 1 < t.Count ? t[i + 1].Text.Trim('"') : null; }
            if (!_schemas.ContainsKey(user)) throw new OracleException(1918, $"user '{user}' does not exist");
            if (t.Any(x => x.Is("REPLACE")) && Word("REPLACE") != Password(user)) throw new OracleException(28008, "invalid old password");
            Sqlite($"DELETE FROM \"{user}\"._ORA_PASSWORD");
            Sqlite($"INSERT INTO \"{user}\"._ORA_PASSWORD (PASSWORD) VALUES (:P)", new Dictionary<string, object> { ["P"] = Word("BY") });
        }

        #endregion
    }
}
