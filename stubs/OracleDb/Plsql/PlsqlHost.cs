// Stand-in for the Oracle database's PL/SQL engine (not the real thing): what the plain runner needs from
// its host (SQL), what a debugger can hook, and the standalone in-memory SQLite host.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.Data.Sqlite;

namespace OracleDb.Plsql
{
    /// <summary>An ORA- error raised by the run (Code is the positive ORA number).</summary>
    public sealed class PlsqlException : Exception
    {
        public int Code { get; }
        public int Line { get; set; }
        /// <summary>Exception name for handlers (NO_DATA_FOUND, a user exception...).</summary>
        public string Name { get; set; }
        /// <summary>Whether an enclosing exception handler of the run takes this error (known when the debugger hears of it).</summary>
        public bool Caught { get; internal set; }
        /// <summary>Where a caught error is handled: the frame and the first line of its handler.</summary>
        public PlsqlFrame CatchFrame { get; internal set; }
        public int CatchLine { get; internal set; }
        internal bool Reported;
        public PlsqlException(int code, string message) : base($"ORA-{code:D5}: {message}") { Code = code; }
    }

    /// <summary>
    /// SQL the runner hands to its host. Expressions and statements are Oracle text with <c>:name</c> binds;
    /// bind values are null, long, double, string. Errors are thrown (a PlsqlException keeps its ORA- code).
    /// </summary>
    public interface IPlsqlSqlHost
    {
        /// <summary>Value of one scalar expression (as in <c>SELECT expr FROM DUAL</c>).</summary>
        object EvaluateScalar(string expression, IReadOnlyDictionary<string, object> binds);
        /// <summary>Rows of a query (the INTO list already removed).</summary>
        List<object[]> Query(string sql, IReadOnlyDictionary<string, object> binds);
        /// <summary>Runs a DML statement; returns the rows affected.</summary>
        int Execute(string sql, IReadOnlyDictionary<string, object> binds);
    }

    /// <summary>Optional on a host: the source of another unit a statement calls (<c>NAME</c> or <c>SCHEMA.NAME</c>), or null.</summary>
    public interface IPlsqlUnitResolver
    {
        string GetUnitSource(string name);
    }

    /// <summary>Optional on a host: the schema SQL names resolve in, set to a stored unit's owner while it runs (as the database runs it).</summary>
    public interface IPlsqlSchemaHost
    {
        string Schema { get; set; }
        /// <summary>The owner of the stored unit a name (<c>NAME</c>, <c>SCHEMA.NAME</c>, <c>PACKAGE.MEMBER</c>...) calls.</summary>
        string OwnerOf(string name);
    }

    /// <summary>Where a debugger follows the run: called on the running thread, it may block there (suspend).</summary>
    public interface IPlsqlDebugHook
    {
        void Enter(PlsqlFrame frame);
        void Statement(PlsqlFrame frame);
        void Error(PlsqlFrame frame, PlsqlException error);
        void Exit(PlsqlFrame frame);
    }

    /// <summary>The standalone host: an in-memory SQLite database (Microsoft.Data.Sqlite).</summary>
    public sealed class SqlitePlsqlHost : IPlsqlSqlHost, IPlsqlUnitResolver, IDisposable
    {
        readonly SqliteConnection _cn;
        readonly Dictionary<string, string> _units = new(StringComparer.OrdinalIgnoreCase);

        /// <summary>Makes a unit callable by name (and by SCHEMA.NAME).</summary>
        public void AddUnit(string source, string schema)
        {
            var u = PlsqlUnit.Parse(source, schema);
            foreach (var name in u.Kind == "PackageBody" ? u.Subprograms.Select(x => u.Name + "." + x.Name) : new[] { u.Name })
                _units[name] = _units[(u.Schema ?? schema) + "." + name] = source;
        }

        public string GetUnitSource(string name) => _units.TryGetValue(name, out var s) ? s : null;

        public SqlitePlsqlHost(SqliteConnection connection = null)
        {
            _cn = connection ?? new SqliteConnection("Data Source=:memory:");
            if (_cn.State != System.Data.ConnectionState.Open) _cn.Open();
            _cn.CreateFunction("NVL", (object a, object b) => a ?? b);
            _cn.CreateFunction("MOD", (double a, double b) => b == 0 ? a : a - b * Math.Floor(a / b));
            _cn.CreateFunction("TO_CHAR", (object a) => PlsqlRunner.ToText(a));
            _cn.CreateFunction("TO_NUMBER", (string a) => (object)double.Parse(a, CultureInfo.InvariantCulture));
            _cn.CreateFunction("TRUNC", (double a) => Math.Truncate(a));
        }

        public SqliteConnection Connection => _cn;

        /// <summary>Oracle to SQLite: SYSDATE, FROM DUAL, and '/' as NUMBER (not integer) division.</summary>
        static string Translate(string sql)
        {
            var sb = new System.Text.StringBuilder();
            int pos = 0;
            var toks = PlsqlLexer.Tokenize(sql);
            for (int i = 0; i < toks.Count; i++)
            {
                var t = toks[i];
                string rep = t.Is("/") ? "* 1.0 /" : t.Is("SYSDATE") ? "datetime('now')" : t.Is("FROM") && i + 1 < toks.Count && toks[i + 1].Is("DUAL") ? "" : t.Is("DUAL") && i > 0 && toks[i - 1].Is("FROM") ? "" : null;
                if (rep == null) continue;
                sb.Append(sql, pos, t.Start - pos).Append(rep);
                pos = t.End;
            }
            return sb.Append(sql, pos, sql.Length - pos).ToString();
        }

        SqliteCommand Cmd(string sql, IReadOnlyDictionary<string, object> binds)
        {
            var c = _cn.CreateCommand();
            c.CommandText = Translate(sql);
            foreach (var b in binds) c.Parameters.AddWithValue(":" + b.Key, b.Value ?? DBNull.Value);
            return c;
        }

        static PlsqlException Ora(SqliteException e) =>
            e.Message.Contains("no such table") ? new PlsqlException(942, "table or view does not exist")
            : e.Message.Contains("UNIQUE") ? new PlsqlException(1, "unique constraint violated")
            : System.Text.RegularExpressions.Regex.Match(e.Message, @"no such (?:function|column): ([\w$#]+(?:\.[\w$#]+)?)") is { Success: true } m ? new PlsqlException(904, $"\"{m.Groups[1].Value.ToUpperInvariant()}\": invalid identifier")
            : new PlsqlException(900, e.Message.Replace("SQLite Error ", ""));

        public object EvaluateScalar(string expression, IReadOnlyDictionary<string, object> binds)
        {
            try { using var c = Cmd("SELECT " + expression, binds); var v = c.ExecuteScalar(); return v is DBNull ? null : v; }
            catch (SqliteException e) { throw Ora(e); }
        }

        public List<object[]> Query(string sql, IReadOnlyDictionary<string, object> binds)
        {
            try
            {
                using var c = Cmd(sql, binds);
                using var r = c.ExecuteReader();
                var rows = new List<object[]>();
                while (r.Read()) { var row = new object[r.FieldCount]; r.GetValues(row); for (int i = 0; i < row.Length; i++) if (row[i] is DBNull) row[i] = null; rows.Add(row); }
                return rows;
            }
            catch (SqliteException e) { throw Ora(e); }
        }

        public int Execute(string sql, IReadOnlyDictionary<string, object> binds)
        {
            try { using var c = Cmd(sql, binds); return c.ExecuteNonQuery(); }
            catch (SqliteException e) { throw Ora(e); }
        }

        public void Dispose() => _cn.Dispose();
    }
}
