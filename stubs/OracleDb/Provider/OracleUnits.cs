// Stand-in for an Oracle database session (not the real thing): PL/SQL units kept as source, their compile
// (the statements the plain runner cannot take are the errors), runs of blocks and stored units with the plain
// runner, DBMS_OUTPUT, DBMS_DEBUG_JDWP.CONNECT_TCP, sequences, synonyms and SQL scripts.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;
using OracleDb.Debugger;
using OracleDb.Plsql;

namespace OracleDb.Provider
{
    public sealed partial class OracleConnection
    {
        /// <summary>PROCEDURE, FUNCTION, PACKAGE [BODY], TRIGGER or TYPE [BODY] of a CREATE statement, else null.</summary>
        static string UnitKind(List<Tok> t)
        {
            int i = 1;
            if (i < t.Count && t[i].Is("OR")) i += 2;
            if (i < t.Count && (t[i].Is("EDITIONABLE") || t[i].Is("NONEDITIONABLE"))) i++;
            if (i >= t.Count || !UnitKinds.Contains(t[i].Upper)) return null;
            return i + 1 < t.Count && t[i + 1].Is("BODY") ? t[i].Upper + " BODY" : t[i].Upper;
        }

        /// <summary>Owner and name following the token at index i.</summary>
        (string Owner, string Name) QualifiedName(List<Tok> t, int i) =>
            i + 2 < t.Count && t[i + 1].Is(".") ? (Name(t[i].Text), Name(t[i + 2].Text)) : (CurrentSchema, Name(t[i].Text));

        void CreateUnit(string text, List<Tok> t)
        {
            string kind = UnitKind(t);
            int k = t.FindIndex(x => x.Is(kind.Split(' ')[0]));
            var (owner, name) = QualifiedName(t, k + (kind.EndsWith(" BODY") ? 2 : 1));
            if (!_schemas.ContainsKey(owner)) throw new OracleException(1917, $"user or role '{owner}' does not exist");
            string source = Regex.Replace(text.Substring(t[k].Start), @"\s*/\s*$", "");
            if (!source.TrimEnd().EndsWith(";")) source += ";";
            string now = DateTime.Now.ToString(DateFormat, CultureInfo.InvariantCulture);
            Sqlite($"INSERT INTO \"{owner}\"._ORA_OBJECTS (NAME, TYPE, SOURCE, CREATED, LAST_DDL_TIME, DEBUG, OPTIMIZE_LEVEL) VALUES (:N, :T, :S, :C, :C, :D, :O) " +
                "ON CONFLICT (NAME, TYPE) DO UPDATE SET SOURCE = excluded.SOURCE, LAST_DDL_TIME = excluded.LAST_DDL_TIME, DEBUG = excluded.DEBUG, OPTIMIZE_LEVEL = excluded.OPTIMIZE_LEVEL",
                new Dictionary<string, object> { ["N"] = name, ["T"] = kind, ["S"] = source, ["C"] = now, ["D"] = _plsqlDebug ? 1 : 0, ["O"] = _optimizeLevel });
            _dictionaryStale = true;
            WarnIfErrors(kind, "created", (kind, source));
        }

        /// <summary>The success-with-compilation-error message an Oracle driver gives when a unit compiled has errors.</summary>
        void WarnIfErrors(string kind, string verb, params (string Kind, string Source)[] units)
        {
            if (units.Any(u => u.Source != null && CompileErrors(u.Kind, u.Source).Count > 0))
                Notify?.SetWarningMessage($"Warning: {char.ToUpper(kind[0]) + kind.Substring(1).ToLowerInvariant()} {verb} with compilation errors.");
        }

        /// <summary>
        /// ALTER PROCEDURE|FUNCTION|PACKAGE|TRIGGER|TYPE name COMPILE [PACKAGE|BODY] [DEBUG] [PLSQL_OPTIMIZE_LEVEL = n] [PLSQL_DEBUG = TRUE|FALSE] ...:
        /// recompiles the unit (a package with its body unless BODY) with the settings given, else the session's.
        /// </summary>
        void AlterUnit(List<Tok> t)
        {
            var (owner, name) = QualifiedName(t, 2);
            bool bodyOnly = t.Any(x => x.Is("BODY"));
            string Setting(string key) { int i = t.FindIndex(x => x.Is(key)); return i >= 0 && i + 2 < t.Count ? t[i + 2].Text.Trim('\'') : null; }
            string debug = Setting("PLSQL_DEBUG"), level = Setting("PLSQL_OPTIMIZE_LEVEL"), kind = bodyOnly ? t[1].Upper + " BODY" : t[1].Upper;
            int n = Sqlite($"UPDATE \"{owner}\"._ORA_OBJECTS SET LAST_DDL_TIME = :C, DEBUG = :D, OPTIMIZE_LEVEL = :O WHERE NAME = :N AND (TYPE = :T OR (:B = 0 AND TYPE = :T || ' BODY'))",
                new Dictionary<string, object>
                {
                    ["N"] = name, ["T"] = kind, ["B"] = bodyOnly ? 1 : 0, ["C"] = DateTime.Now.ToString(DateFormat, CultureInfo.InvariantCulture),
                    ["D"] = t.Any(x => x.Is("DEBUG")) || (debug ?? (_plsqlDebug ? "TRUE" : "FALSE")).Equals("TRUE", StringComparison.OrdinalIgnoreCase) ? 1 : 0,
                    ["O"] = level != null ? int.Parse(level, CultureInfo.InvariantCulture) : _optimizeLevel
                });
            if (n == 0) throw new OracleException(4043, $"object {name} does not exist");
            _dictionaryStale = true;
            WarnIfErrors(kind, "altered", (kind, Source(owner, name, kind)), (kind + " BODY", bodyOnly ? null : Source(owner, name, kind + " BODY")));
        }

        void DropObject(List<Tok> t)
        {
            int k = t[1].Is("PUBLIC") ? 2 : 1;
            var (owner, name) = QualifiedName(t, k + (t[k + 1].Is("BODY") ? 2 : 1));
            string kind = t[k + 1].Is("BODY") ? t[k].Upper + " BODY" : t[k].Upper;
            int n = kind == "SEQUENCE" ? Sqlite($"DELETE FROM \"{owner}\"._ORA_SEQUENCES WHERE NAME = :N", new Dictionary<string, object> { ["N"] = name })
                : k == 2 ? _schemas.Keys.Sum(s => Sqlite($"DELETE FROM \"{s}\"._ORA_PUBLIC_SYNONYMS WHERE NAME = :N", new Dictionary<string, object> { ["N"] = name }))
                : kind == "SYNONYM" ? Sqlite($"DELETE FROM \"{owner}\"._ORA_SYNONYMS WHERE NAME = :N", new Dictionary<string, object> { ["N"] = name })
                : Sqlite($"DELETE FROM \"{owner}\"._ORA_OBJECTS WHERE NAME = :N AND (TYPE = :T OR TYPE = :T || ' BODY')", new Dictionary<string, object> { ["N"] = name, ["T"] = kind });
            if (kind == "SYNONYM") Sqlite($"DROP VIEW IF EXISTS temp.\"{name}\"");
            // Every missing object gives ORA-04043 here, whereas Oracle reports a missing sequence
            // as ORA-02289 and a missing synonym with its own synonym errors.
            if (n == 0) throw new OracleException(4043, $"object {name} does not exist");
            _dictionaryStale = true;
        }

        /// <summary>CREATE SEQUENCE name [START WITH n] [INCREMENT BY n]; CREATE [OR REPLACE] [PUBLIC] SYNONYM name FOR [owner.]object (a public one is kept in the creator's file, owned by PUBLIC).</summary>
        void CreateSequenceOrSynonym(List<Tok> t)
        {
            int k = t.FindIndex(x => x.Is("SEQUENCE") || x.Is("SYNONYM"));
            var (owner, name) = QualifiedName(t, k + 1);
            if (t[k].Is("SEQUENCE"))
            {
                // Only START WITH and INCREMENT BY are read, and MIN_VALUE is stored as 1 even for
                // a negative increment. Oracle also honours MINVALUE, MAXVALUE, CYCLE and CACHE,
                // and gives a descending sequence a negative default minimum.
                long Option(string word, long dflt) { int i = t.FindIndex(x => x.Is(word)); return i >= 0 && i + 2 < t.Count ? long.Parse(t[i + 2].Text) : dflt; }
                long inc = Option("INCREMENT", 1);
                Sqlite($"INSERT INTO \"{owner}\"._ORA_SEQUENCES (NAME, LAST_NUMBER, INCREMENT_BY, MIN_VALUE) VALUES (:N, :L, :I, 1)",
                    new Dictionary<string, object> { ["N"] = name, ["L"] = Option("START", 1), ["I"] = inc });
            }
            else
            {
                var (tOwner, tName) = QualifiedName(t, t.FindIndex(x => x.Is("FOR")) + 1);
                Sqlite($"INSERT OR REPLACE INTO \"{owner}\".{(t[k - 1].Is("PUBLIC") ? "_ORA_PUBLIC_SYNONYMS" : "_ORA_SYNONYMS")} (NAME, TABLE_OWNER, TABLE_NAME) VALUES (:N, :O, :T)",
                    new Dictionary<string, object> { ["N"] = name, ["O"] = tOwner, ["T"] = tName });
            }
            RecordObject(owner, name, t[k - 1].Is("PUBLIC") ? "PUBLIC SYNONYM" : t[k].Upper);
            _dictionaryStale = true;
        }

        /// <summary>Keeps CREATED and LAST_DDL_TIME of tables, views, indexes, sequences and synonyms.</summary>
        void RecordDdl(List<Tok> t)
        {
            _dictionaryStale = true;
            int k = t.FindIndex(x => x.Is("TABLE") || x.Is("VIEW") || x.Is("INDEX"));
            if (k < 0 || k + 1 >= t.Count) return;
            if (t[k + 1].Is("IF")) k += t[k + 2].Is("NOT") ? 3 : 2;
            var (owner, name) = QualifiedName(t, k + 1);
            if (t[0].Is("DROP")) Sqlite($"DELETE FROM \"{owner}\"._ORA_OBJECTS WHERE NAME = :N AND TYPE = :T", new Dictionary<string, object> { ["N"] = name, ["T"] = t[k].Upper });
            else RecordObject(owner, name, t[k].Upper);
        }

        void RecordObject(string owner, string name, string type)
        {
            string now = DateTime.Now.ToString(DateFormat, CultureInfo.InvariantCulture);
            Sqlite($"INSERT INTO \"{owner}\"._ORA_OBJECTS (NAME, TYPE, CREATED, LAST_DDL_TIME, DEBUG) VALUES (:N, :T, :C, :C, 0) ON CONFLICT (NAME, TYPE) DO UPDATE SET LAST_DDL_TIME = excluded.LAST_DDL_TIME",
                new Dictionary<string, object> { ["N"] = name, ["T"] = type, ["C"] = now });
        }

        /// <summary>
        /// The stand-in's compile: line, position and text of what the plain runner cannot parse or run.
        /// Package specs are checked member by member, triggers from their DECLARE or BEGIN on; types are taken as written.
        /// </summary>
        internal static List<(int Line, int Position, string Text)> CompileErrors(string kind, string source)
        {
            var errors = new List<(int, int, string)>();
            var body = Regex.Match(source, @"\b(DECLARE|BEGIN)\b", RegexOptions.IgnoreCase);
            IEnumerable<(string Text, int LineOffset)> parts = kind switch
            {
                "PROCEDURE" or "FUNCTION" or "PACKAGE BODY" => new[] { (source, 0) },
                "TRIGGER" when body.Success => new[] { (source.Substring(body.Index), source.Substring(0, body.Index).Count(c => c == '\n')) },
                "PACKAGE" => PackageMembers(source).Select(m => (m.Header + " IS BEGIN NULL; END;", m.Line - 1)),
                _ => Enumerable.Empty<(string, int)>()
            };
            foreach (var (text, offset) in parts)
            {
                try
                {
                    foreach (var s in PlsqlUnit.Parse(text).Unsupported)
                        errors.Add((s.Line + offset, s.Column, $"PLS-00999: not supported by the plain PL/SQL runner: {s.Text}"));
                }
                catch (PlsqlException e) { errors.Add((e.Line + offset, 1, Regex.Replace(e.Message, @"^ORA-\d+: (line \d+: )?", ""))); }
            }
            return errors;
        }

        /// <summary>The PROCEDURE/FUNCTION headers of a package spec with the line each starts on.</summary>
        internal static List<(string Name, string Header, int Line)> PackageMembers(string spec)
        {
            var members = new List<(string, string, int)>();
            var t = Tokens(spec);
            int start = t.FindIndex(x => x.Is("IS") || x.Is("AS"));
            for (int i = start + 1; i < t.Count; i++)
            {
                if (!(t[i].Is("PROCEDURE") || t[i].Is("FUNCTION")) || i + 1 >= t.Count) continue;
                int j = i, depth = 0;
                while (j < t.Count && !(depth == 0 && t[j].Is(";"))) { if (t[j].Is("(")) depth++; if (t[j].Is(")")) depth--; j++; }
                members.Add((Name(t[i + 1].Text), spec.Substring(t[i].Start, t[Math.Min(j, t.Count) - 1].End - t[i].Start), t[i].Line));
                i = j;
            }
            return members;
        }

        /// <summary>The source of a stored unit (NAME, SCHEMA.NAME, or PACKAGE.MEMBER / SCHEMA.PACKAGE.MEMBER cut from the package body).</summary>
        public string GetUnitSource(string name)
        {
            var parts = Regex.Split(name, @"\s*\.\s*").Select(Name).ToList();
            string owner = OwnerOf(name);
            if (owner == parts[0] && parts.Count > 1) parts.RemoveAt(0);
            if (parts.Count == 1) return Source(owner, parts[0], null);
            string body = Source(owner, parts[0], "PACKAGE BODY");
            if (body == null) return null;
            var m = Regex.Match(body, $@"\b(PROCEDURE|FUNCTION)\s+{Regex.Escape(parts[1])}\b.*?\bEND\s+{Regex.Escape(parts[1])}\s*;", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            return m.Success ? m.Value : null;
        }

        /// <summary>The schema of a stored unit name: its first part when that is a schema holding the unit, else the current schema.</summary>
        public string OwnerOf(string name)
        {
            var parts = Regex.Split(name, @"\s*\.\s*").Select(Name).ToList();
            return parts.Count > 1 && _schemas.ContainsKey(parts[0]) && (parts.Count == 3 || Source(parts[0], parts[1], null) != null) ? parts[0] : CurrentSchema;
        }

        string IPlsqlSchemaHost.Schema { get => CurrentSchema; set => SetCurrentSchema(value); }

        string Source(string owner, string name, string type)
        {
            if (!_schemas.ContainsKey(owner)) return null;
            using var c = new SqliteCommand($"SELECT SOURCE FROM \"{owner}\"._ORA_OBJECTS WHERE NAME = $n AND " + (type == null ? "TYPE IN ('PROCEDURE', 'FUNCTION')" : "TYPE = $t"), _db);
            c.Parameters.AddWithValue("$n", name);
            c.Parameters.AddWithValue("$t", type ?? "");
            return c.ExecuteScalar() as string;
        }

        /// <summary>A stored procedure or function called with the command's parameters (by name); OUT values and the return value come back.</summary>
        void CallUnit(OracleCommand cmd)
        {
            if (CallBuiltIn(cmd.CommandText, cmd.Binds.Select(p => p.Value).ToList())) return;
            string source = GetUnitSource(cmd.CommandText.Trim()) ?? throw new OracleException(6550, $"PLS-00201: identifier '{cmd.CommandText.Trim()}' must be declared");
            var unit = PlsqlUnit.Parse(source, OwnerOf(cmd.CommandText.Trim()));
            var args = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            foreach (var p in cmd.Binds.Where(p => p.Direction == ParameterDirection.Input || p.Direction == ParameterDirection.InputOutput))
                args[Name(p.ParameterName)] = ToRunner(p.Value);
            var res = Run(unit, args);
            foreach (var p in cmd.Binds)
            {
                if (p.Direction == ParameterDirection.ReturnValue) p.Value = FromRunner(res.ReturnValue, p.OracleDbType);
                else if (p.Direction != ParameterDirection.Input && res.OutValues.TryGetValue(Name(p.ParameterName), out var v)) p.Value = FromRunner(v, p.OracleDbType);
            }
        }

        /// <summary>
        /// An anonymous block (one with binds runs as a procedure with an IN OUT parameter per bind); DBMS_OUTPUT.ENABLE/DISABLE switch the session's buffer;
        /// DBMS_DEBUG_JDWP.CONNECT_TCP(host, port) dials the debugger, which then follows the next run of this session.
        /// </summary>
        void RunBlock(string text, OracleCommand cmd)
        {
            var call = Regex.Match(text, @"^\s*BEGIN\s+((?:DBMS_DEBUG_JDWP|DBMS_OUTPUT)\s*\.\s*\w+)\s*(?:\((.*)\))?\s*;\s*END\s*;?\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (call.Success && CallBuiltIn(call.Groups[1].Value, call.Groups[2].Value.Split(',').Select(a => (object)a.Trim().Trim('\'')).ToList())) return;
            if (Regex.IsMatch(text, @"DBMS_OUTPUT\s*\.\s*ENABLE", RegexOptions.IgnoreCase)) _outputEnabled = true;
            if (Regex.IsMatch(text, @"DBMS_OUTPUT\s*\.\s*DISABLE", RegexOptions.IgnoreCase)) _outputEnabled = false;
            var binds = cmd.Binds.ToList();
            var toks = Tokens(text);
            var names = toks.Where(x => x.Kind == TokKind.Bind).Select(x => Name(x.Text)).Distinct().ToList();
            if (names.Count == 0) { Run(PlsqlUnit.Parse(text, CurrentSchema), new Dictionary<string, object>()); return; }
            var bound = names.Select((n, i) => binds.FirstOrDefault(x => Name(x.ParameterName) == n) ?? (i < binds.Count ? binds[i] : null)
                ?? throw new OracleException(1008, "not all variables bound")).ToList();
            var sb = new StringBuilder();
            int last = 0;
            foreach (var k in toks.Where(x => x.Kind == TokKind.Bind || x == toks[0]))
            {
                string rep = k.Kind == TokKind.Bind ? "B$" + Name(k.Text)
                    : "PROCEDURE ANONYMOUS_BLOCK (" + string.Join(", ", names.Select((n, i) => $"B${n} IN OUT {(bound[i].OracleDbType switch { OracleDbType.Decimal or OracleDbType.Int32 or OracleDbType.Int64 or OracleDbType.BinaryDouble or OracleDbType.BinaryFloat => "NUMBER", OracleDbType.Date or OracleDbType.TimeStamp => "DATE", _ => "VARCHAR2" })}")) + ") IS" + (k.Is("DECLARE") ? "" : " " + k.Text);
                sb.Append(text, last, k.Start - last).Append(rep);
                last = k.End;
            }
            sb.Append(text, last, text.Length - last);
            var res = Run(PlsqlUnit.Parse(sb.ToString(), CurrentSchema), names.Select((n, i) => (n, i)).ToDictionary(x => "B$" + x.n, x => ToRunner(bound[x.i].Value)));
            for (int i = 0; i < names.Count; i++)
                if (bound[i].Direction != ParameterDirection.Input && res.OutValues.TryGetValue("B$" + names[i], out var v)) bound[i].Value = FromRunner(v, bound[i].OracleDbType);
        }

        /// <summary>
        /// The packaged procedures the session itself answers: DBMS_DEBUG_JDWP.CONNECT_TCP(host, port) dials the
        /// debugger, which then follows the session's next run; DISCONNECT; DBMS_OUTPUT.ENABLE/DISABLE.
        /// </summary>
        bool CallBuiltIn(string name, IList<object> args)
        {
            switch (Regex.Replace(name, @"[\s""]", "").ToUpperInvariant())
            {
                case "DBMS_DEBUG_JDWP.CONNECT_TCP":
                    _debuggee?.Dispose();
                    _debuggee = null;
                    try { _debuggee = JdwpDebuggee.Connect(Convert.ToString(args[0], CultureInfo.InvariantCulture), Convert.ToInt32(args[1], CultureInfo.InvariantCulture)); }
                    catch (Exception e) when (e is System.Net.Sockets.SocketException || e is System.IO.IOException || e is FormatException || e is ArgumentOutOfRangeException)
                    {
                        throw new OracleException(30683, "failure establishing connection to debugger: " + e.Message);
                    }
                    return true;
                case "DBMS_DEBUG_JDWP.DISCONNECT":
                    _debuggee?.Dispose();
                    _debuggee = null;
                    return true;
                case "DBMS_OUTPUT.ENABLE":
                    _outputEnabled = true;
                    return true;
                case "DBMS_OUTPUT.DISABLE":
                    _outputEnabled = false;
                    return true;
                default:
                    return false;
            }
        }

        PlsqlResult Run(PlsqlUnit unit, IDictionary<string, object> args)
        {
            PlsqlResult res;
            if (_debuggee != null)
            {
                // The debugger is let go after a single run, whereas in Oracle a session joined by
                // DBMS_DEBUG_JDWP.CONNECT_TCP stays attached until DISCONNECT or until the session
                // ends.
                using (var d = _debuggee) { _debuggee = null; res = d.Run(unit, args, this); }
            }
            else res = new PlsqlRunner(this).Run(unit, args);
            if (_outputEnabled) _output.AddRange(res.Output);
            if (res.Error != null) throw new OracleException(res.Error.Code, res.Error.Message);
            return res;
        }

        static object ToRunner(object v) => v switch
        {
            null or DBNull => null,
            decimal d => d == Math.Truncate(d) && Math.Abs(d) < long.MaxValue ? (object)(long)d : (double)d,
            int or short or byte => Convert.ToInt64(v),
            float or double => Convert.ToDouble(v),
            DateTime dt => dt.ToString(DateFormat, CultureInfo.InvariantCulture),
            bool b => b ? 1L : 0L,
            _ => Convert.ToString(v, CultureInfo.InvariantCulture)
        };

        static object FromRunner(object v, OracleDbType type)
        {
            if (v == null) return DBNull.Value;
            if (v is long || v is double) return type == OracleDbType.BinaryDouble ? Convert.ToDouble(v) : (object)Convert.ToDecimal(v, CultureInfo.InvariantCulture);
            if (v is bool b) return b;
            return (type == OracleDbType.Date || type == OracleDbType.TimeStamp) && DateTime.TryParse(v.ToString(), CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) ? d : v;
        }

        #region Host of the plain runner

        public object EvaluateScalar(string expression, IReadOnlyDictionary<string, object> binds)
        {
            var rows = Query("SELECT " + expression, binds);
            return rows.Count > 0 ? rows[0][0] : null;
        }

        public List<object[]> Query(string sql, IReadOnlyDictionary<string, object> binds)
        {
            try
            {
                using var c = Translate(sql, RunnerBinds(binds), true, false);
                using var r = c.ExecuteReader();
                var rows = new List<object[]>();
                while (r.Read()) { var row = new object[r.FieldCount]; r.GetValues(row); for (int i = 0; i < row.Length; i++) if (row[i] is DBNull) row[i] = null; rows.Add(row); }
                return rows;
            }
            catch (SqliteException e) { throw new PlsqlException(Ora(e).Number, Regex.Replace(Ora(e).Message, @"^ORA-\d+: ", "")); }
        }

        public int Execute(string sql, IReadOnlyDictionary<string, object> binds)
        {
            try
            {
                using var c = Translate(sql, RunnerBinds(binds), true, false);
                return c.ExecuteNonQuery();
            }
            catch (SqliteException e) { throw new PlsqlException(Ora(e).Number, Regex.Replace(Ora(e).Message, @"^ORA-\d+: ", "")); }
        }

        static IEnumerable<OracleParameter> RunnerBinds(IReadOnlyDictionary<string, object> binds) =>
            binds.Select(b => new OracleParameter { ParameterName = b.Key, Value = b.Value });

        #endregion

        /// <summary>Runs a SQL*Plus style script as the given schema: statements end with ';', PL/SQL units with a line holding '/'.</summary>
        internal void RunScript(string script, string schema)
        {
            string saved = CurrentSchema;
            if (schema != CurrentSchema) SetCurrentSchema(schema);
            try
            {
                var statement = new StringBuilder();
                bool plsql = false;
                // SQL*Plus commands such as SET, SPOOL or @ are not recognised and become part of
                // a statement. A line holding '/' runs only a PL/SQL unit, whereas SQL*Plus runs
                // its buffer on '/' after any statement.
                foreach (string line in script.Replace("\r", "").Split('\n'))
                {
                    if (statement.Length == 0)
                    {
                        if (line.Trim().Length == 0 || line.TrimStart().StartsWith("--")) continue;
                        var t = Tokens(line);
                        plsql = t.Count > 0 && (t[0].Is("BEGIN") || t[0].Is("DECLARE") || t[0].Is("CREATE") && UnitKind(t) != null);
                    }
                    if (plsql && line.Trim() == "/") { Exec(statement.ToString()); statement.Clear(); continue; }
                    statement.AppendLine(line);
                    if (!plsql && line.TrimEnd().EndsWith(";")) { Exec(statement.ToString()); statement.Clear(); }
                }
                if (statement.ToString().Trim().Length > 0) Exec(statement.ToString());
            }
            finally { if (saved != CurrentSchema) SetCurrentSchema(saved); }

            void Exec(string sql)
            {
                using var c = new OracleCommand { Connection = this, CommandText = sql };
                c.ExecuteNonQuery();
            }
        }
    }
}
