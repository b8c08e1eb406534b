// Stand-in for the Oracle data dictionary (not the real thing): the ALL_* views the tools read, computed from
// the SQLite catalog of each attached schema and from the stand-in's own tables of PL/SQL unit sources,
// sequences and synonyms; kept as TEMP tables and rebuilt when a DDL statement (of any session) changed something.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;
using OracleDb.Plsql;

namespace OracleDb.Provider
{
    public sealed partial class OracleConnection
    {
        /// <summary>View name and columns; N marks NUMBER, D DATE, others are VARCHAR2.</summary>
        static readonly string[] Views =
        {
            "ALL_USERS: USERNAME, USER_ID N, CREATED D, COMMON, ORACLE_MAINTAINED",
            "ALL_OBJECTS: OWNER, OBJECT_NAME, SUBOBJECT_NAME, OBJECT_ID N, DATA_OBJECT_ID N, OBJECT_TYPE, CREATED D, LAST_DDL_TIME D, TIMESTAMP, STATUS, TEMPORARY, GENERATED, SECONDARY, EDITION_NAME",
            "ALL_TABLES: OWNER, TABLE_NAME, TABLESPACE_NAME, NUM_ROWS N, TEMPORARY, NESTED, PARTITIONED, IOT_TYPE, DROPPED, EXTERNAL",
            "ALL_ALL_TABLES: OWNER, TABLE_NAME, TABLESPACE_NAME, TABLE_TYPE_OWNER, TABLE_TYPE, TEMPORARY, NESTED",
            "ALL_EXTERNAL_TABLES: OWNER, TABLE_NAME, TYPE_OWNER, TYPE_NAME, DEFAULT_DIRECTORY_OWNER, DEFAULT_DIRECTORY_NAME",
            "ALL_VIEWS: OWNER, VIEW_NAME, TEXT_LENGTH N, TEXT, TYPE_TEXT, OID_TEXT, VIEW_TYPE_OWNER, VIEW_TYPE, EDITIONING_VIEW, READ_ONLY",
            "ALL_TAB_COLUMNS: OWNER, TABLE_NAME, COLUMN_NAME, DATA_TYPE, DATA_TYPE_MOD, DATA_TYPE_OWNER, DATA_LENGTH N, DATA_PRECISION N, DATA_SCALE N, NULLABLE, COLUMN_ID N, DATA_DEFAULT, CHAR_LENGTH N, CHAR_USED, IDENTITY_COLUMN",
            "ALL_CONSTRAINTS: OWNER, CONSTRAINT_NAME, CONSTRAINT_TYPE, TABLE_NAME, SEARCH_CONDITION, R_OWNER, R_CONSTRAINT_NAME, DELETE_RULE, STATUS, INDEX_OWNER, INDEX_NAME",
            "ALL_CONS_COLUMNS: OWNER, CONSTRAINT_NAME, TABLE_NAME, COLUMN_NAME, POSITION N",
            "ALL_SEQUENCES: SEQUENCE_OWNER, SEQUENCE_NAME, MIN_VALUE N, MAX_VALUE N, INCREMENT_BY N, CYCLE_FLAG, ORDER_FLAG, CACHE_SIZE N, LAST_NUMBER N",
            "ALL_SYNONYMS: OWNER, SYNONYM_NAME, TABLE_OWNER, TABLE_NAME, DB_LINK",
            "ALL_SOURCE: OWNER, NAME, TYPE, LINE N, TEXT, ORIGIN_CON_ID N",
            "ALL_ERRORS: OWNER, NAME, TYPE, SEQUENCE N, LINE N, POSITION N, TEXT, ATTRIBUTE, MESSAGE_NUMBER N",
            "ALL_ARGUMENTS: OWNER, OBJECT_NAME, PACKAGE_NAME, OBJECT_ID N, OVERLOAD, SUBPROGRAM_ID N, ARGUMENT_NAME, POSITION N, SEQUENCE N, DATA_LEVEL N, DATA_TYPE, DEFAULTED, DEFAULT_VALUE, IN_OUT, DATA_LENGTH N, DATA_PRECISION N, DATA_SCALE N, TYPE_OWNER, TYPE_NAME, TYPE_SUBNAME, PLS_TYPE, CHAR_LENGTH N",
            "ALL_PROCEDURES: OWNER, OBJECT_NAME, PROCEDURE_NAME, OBJECT_ID N, SUBPROGRAM_ID N, OVERLOAD, OBJECT_TYPE, AGGREGATE, PIPELINED",
            "ALL_PLSQL_OBJECT_SETTINGS: OWNER, NAME, TYPE, PLSQL_OPTIMIZE_LEVEL N, PLSQL_CODE_TYPE, PLSQL_DEBUG, PLSQL_WARNINGS, NLS_LENGTH_SEMANTICS, PLSQL_CCFLAGS, PLSCOPE_SETTINGS",
            "ALL_INDEXES: OWNER, INDEX_NAME, INDEX_TYPE, TABLE_OWNER, TABLE_NAME, TABLE_TYPE, UNIQUENESS, STATUS, GENERATED, DOMIDX_STATUS",
            "ALL_IND_COLUMNS: INDEX_OWNER, INDEX_NAME, TABLE_OWNER, TABLE_NAME, COLUMN_NAME, COLUMN_POSITION N, DESCEND",
            "ALL_TRIGGERS: OWNER, TRIGGER_NAME, TRIGGER_TYPE, TRIGGERING_EVENT, TABLE_OWNER, BASE_OBJECT_TYPE, TABLE_NAME, STATUS, DESCRIPTION, TRIGGER_BODY",
            "ALL_TYPES: OWNER, TYPE_NAME, TYPECODE, ATTRIBUTES N, METHODS N, PREDEFINED, INCOMPLETE, FINAL, INSTANTIABLE, SUPERTYPE_OWNER, SUPERTYPE_NAME",
            "ALL_MVIEWS: OWNER, MVIEW_NAME, CONTAINER_NAME, QUERY",
        };

        readonly object _dictionaryLock = new();

        string _dataVersions;

        /// <summary>
        /// Rebuilds the views once when stale: after this session's DDL, or when another session changed a schema file (its data_version);
        /// the tools use a session from several threads (the intellisense reads the default one's container).
        /// </summary>
        void RefreshDictionary()
        {
            lock (_dictionaryLock)
            {
                string versions = string.Join(",", _schemas.Keys.Select(s => Rows($"PRAGMA \"{s}\".data_version")[0][0]));
                if (versions != _dataVersions) { _dataVersions = versions; _dictionaryStale = true; }
                BuildDictionary();
            }
        }

        void BuildDictionary()
        {
            if (!_dictionaryStale) return;
            _dictionaryStale = false;
            foreach (string view in Views)
            {
                string name = view[..view.IndexOf(':')];
                var cols = view[(name.Length + 1)..].Split(',').Select(c => c.Trim().Split(' ')).Select(c => $"{c[0]} {(c.Length == 1 ? "VARCHAR2(4000)" : c[1] == "N" ? "NUMBER" : "DATE")}");
                Sqlite($"DROP TABLE IF EXISTS temp.{name}");
                Sqlite($"CREATE TEMP TABLE {name} ({string.Join(", ", cols)})");
            }
            long id = 0;
            foreach (var v in Rows("SELECT name FROM sqlite_temp_master WHERE type = 'view'")) Sqlite($"DROP VIEW temp.\"{v[0]}\"");
            foreach (string s in _schemas.Keys.OrderBy(x => x))
            {
                string fileTime = File.GetCreationTime(_schemas[s]).ToString(DateFormat, CultureInfo.InvariantCulture);
                Add("ALL_USERS", s, ++id, fileTime, "NO", "N");
                var made = Rows($"SELECT NAME, TYPE, SOURCE, CREATED, LAST_DDL_TIME, DEBUG, OPTIMIZE_LEVEL FROM \"{s}\"._ORA_OBJECTS").ToDictionary(r => (string)r[0] + "|" + r[1]);
                object[] Times(string n, string type) => made.TryGetValue(n + "|" + type, out var r) ? new[] { r[3], r[4] } : new object[] { fileTime, fileTime };
                foreach (var m in Rows($"SELECT type, name, sql, tbl_name FROM \"{s}\".sqlite_master WHERE name NOT LIKE '\\_ORA\\_%' ESCAPE '\\' AND name NOT LIKE 'sqlite_%'"))
                {
                    string type = ((string)m[0]).ToUpperInvariant(), n = (string)m[1], sql = m[2] as string ?? "";
                    var times = Times(n, type);
                    // Every table and view is VALID here, and each gets a DATA_OBJECT_ID. Oracle
                    // marks a view INVALID when its base objects change, and gives a view no
                    // DATA_OBJECT_ID.
                    Add("ALL_OBJECTS", s, n, null, ++id, id, type, times[0], times[1], times[1], "VALID", "N", "N", "N", null);
                    // TABLESPACE_NAME is fixed at USERS for every table, where Oracle reports the
                    // table's own tablespace.
                    if (type == "TABLE") { Add("ALL_TABLES", s, n, "USERS", null, "N", "NO", "NO", null, "NO", "NO"); Add("ALL_ALL_TABLES", s, n, "USERS", null, null, "N", "NO"); Columns(s, n, sql); }
                    if (type == "VIEW")
                    {
                        string text = Regex.Replace(sql, @"^.*?\bAS\s+", "", RegexOptions.Singleline | RegexOptions.IgnoreCase);
                        Add("ALL_VIEWS", s, n, text.Length, text, null, null, null, null, "N", "N");
                        Columns(s, n, null);
                    }
                }
                foreach (var q in Rows($"SELECT NAME, LAST_NUMBER, INCREMENT_BY, MIN_VALUE FROM \"{s}\"._ORA_SEQUENCES"))
                {
                    var times = Times((string)q[0], "SEQUENCE");
                    Add("ALL_OBJECTS", s, q[0], null, ++id, null, "SEQUENCE", times[0], times[1], times[1], "VALID", "N", "N", "N", null);
                    // MAX_VALUE, CYCLE_FLAG, ORDER_FLAG and CACHE_SIZE are fixed here, whatever
                    // the sequence was created with. Oracle reports the sequence's own settings,
                    // such as a cache of 20 by default.
                    Add("ALL_SEQUENCES", s, q[0], q[3], 9999999999999999999999999999m, q[2], "N", "N", 0, q[1]);
                }
                foreach (var y in Rows($"SELECT NAME, TABLE_OWNER, TABLE_NAME FROM \"{s}\"._ORA_SYNONYMS"))
                {
                    var times = Times((string)y[0], "SYNONYM");
                    Add("ALL_OBJECTS", s, y[0], null, ++id, null, "SYNONYM", times[0], times[1], times[1], "VALID", "N", "N", "N", null);
                    Add("ALL_SYNONYMS", s, y[0], y[1], y[2], null);
                    Sqlite($"DROP VIEW IF EXISTS temp.\"{y[0]}\"");
                    Sqlite($"CREATE TEMP VIEW \"{y[0]}\" AS SELECT * FROM \"{y[1]}\".\"{y[2]}\"");
                }
                // Public synonyms resolve by name in every schema, after the current schema's own objects and the private synonyms.
                foreach (var y in Rows($"SELECT NAME, TABLE_OWNER, TABLE_NAME FROM \"{s}\"._ORA_PUBLIC_SYNONYMS"))
                {
                    var times = Times((string)y[0], "PUBLIC SYNONYM");
                    Add("ALL_OBJECTS", "PUBLIC", y[0], null, ++id, null, "SYNONYM", times[0], times[1], times[1], "VALID", "N", "N", "N", null);
                    Add("ALL_SYNONYMS", "PUBLIC", y[0], y[1], y[2], null);
                    if (Rows($"SELECT 1 FROM \"{CurrentSchema}\".sqlite_master WHERE name = '{((string)y[0]).Replace("'", "''")}'").Count == 0)
                        Sqlite($"CREATE TEMP VIEW IF NOT EXISTS \"{y[0]}\" AS SELECT * FROM \"{y[1]}\".\"{y[2]}\"");
                }
                foreach (var u in made.Values.Where(r => r[2] is string))
                    Unit(s, (string)u[0], (string)u[1], (string)u[2], u[3], u[4], Convert.ToInt64(u[5]) != 0, Convert.ToInt64(u[6] ?? 2L), ++id);
            }
        }

        void Unit(string owner, string name, string type, string source, object created, object ddlTime, bool debug, long optimizeLevel, long id)
        {
            var errors = CompileErrors(type, source);
            Add("ALL_OBJECTS", owner, name, null, id, null, type, created, ddlTime, ddlTime, errors.Count == 0 ? "VALID" : "INVALID", "N", "N", "N", "ORA$BASE");
            // The code type, warnings, length semantics and PL/Scope settings are fixed here.
            // Oracle records the ones in force when the unit was compiled.
            Add("ALL_PLSQL_OBJECT_SETTINGS", owner, name, type, optimizeLevel, "INTERPRETED", debug ? "TRUE" : "FALSE", "DISABLE:ALL", "BYTE", null, "IDENTIFIERS:NONE");
            string[] lines = source.Replace("\r", "").Split('\n');
            for (int i = 0; i < lines.Length; i++) Add("ALL_SOURCE", owner, name, type, i + 1, lines[i] + "\n", 0);
            for (int i = 0; i < errors.Count; i++)
                Add("ALL_ERRORS", owner, name, type, i + 1, errors[i].Line, errors[i].Position, errors[i].Text, "ERROR", int.TryParse(Regex.Match(errors[i].Text, @"\d+").Value, out int n) ? n : 0);
            var trigger = Regex.Match(source, @"^TRIGGER\s+\S+\s+(BEFORE|AFTER|INSTEAD\s+OF)\s+(.+?)\s+ON\s+(?:""?(\w+)""?\s*\.\s*)?""?(\w+)""?(.*?)\b(DECLARE|BEGIN)\b", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            // BASE_OBJECT_TYPE is always TABLE here, also for an INSTEAD OF trigger, which Oracle
            // reports on a VIEW.
            if (type == "TRIGGER" && trigger.Success)
                Add("ALL_TRIGGERS", owner, name, trigger.Groups[1].Value.ToUpperInvariant() + (Regex.IsMatch(trigger.Groups[5].Value, @"FOR\s+EACH\s+ROW", RegexOptions.IgnoreCase) ? " EACH ROW" : " STATEMENT"),
                    Regex.Replace(trigger.Groups[2].Value.ToUpperInvariant(), @"\s+", " "), trigger.Groups[3].Success ? Name(trigger.Groups[3].Value) : owner, "TABLE", Name(trigger.Groups[4].Value),
                    "ENABLED", source.Substring(7, trigger.Groups[6].Index - 7).Trim(), source.Substring(trigger.Groups[6].Index));
            // FINAL and INSTANTIABLE are always YES here. Oracle reports NO for a type declared
            // NOT FINAL or NOT INSTANTIABLE.
            if (type == "TYPE")
                Add("ALL_TYPES", owner, name, Regex.IsMatch(source, @"\b(TABLE|VARRAY|VARYING\s+ARRAY)\s+OF\b", RegexOptions.IgnoreCase) ? "COLLECTION" : "OBJECT",
                    Regex.Matches(Regex.Match(source, @"\((.*)\)", RegexOptions.Singleline).Groups[1].Value, @"(^|,)\s*\w+\s+\w").Count, Regex.Matches(source, @"\bMEMBER\s+(PROCEDURE|FUNCTION)\b", RegexOptions.IgnoreCase).Count,
                    "NO", "NO", "YES", "YES", null, null);
            if (type == "PROCEDURE" || type == "FUNCTION")
            {
                Add("ALL_PROCEDURES", owner, name, null, id, 1, null, type, "NO", "NO");
                Arguments(owner, name, null, id, 1, null, source);
            }
            else if (type == "PACKAGE")
            {
                Add("ALL_PROCEDURES", owner, name, null, id, 0, null, type, "NO", "NO");
                var members = PackageMembers(source);
                for (int i = 0; i < members.Count; i++)
                {
                    int same = members.Count(m => m.Name == members[i].Name);
                    string overload = same > 1 ? (members.Take(i).Count(m => m.Name == members[i].Name) + 1).ToString() : null;
                    Add("ALL_PROCEDURES", owner, name, members[i].Name, id, i + 1, overload, type, "NO", "NO");
                    Arguments(owner, members[i].Name, name, id, i + 1, overload, members[i].Header + " IS BEGIN NULL; END;");
                }
            }
        }

        /// <summary>ALL_ARGUMENTS rows of one subprogram: the return value at position 0, then the parameters.</summary>
        void Arguments(string owner, string name, string package, long id, int subprogram, string overload, string source)
        {
            PlsqlUnit unit;
            try { unit = PlsqlUnit.Parse(source); }
            catch (PlsqlException) { return; }
            int seq = 0;
            void Arg(string argName, int position, PlsqlType t, string inOut, string dflt) =>
                Add("ALL_ARGUMENTS", owner, name, package, id, overload, subprogram, argName, position, ++seq, 0, t.IsRecord ? "PL/SQL RECORD" : t.Name,
                    dflt != null ? "Y" : "N", dflt, inOut, t.MaxLength > 0 ? t.MaxLength : null, t.Precision > 0 ? t.Precision : null, t.Scale >= 0 ? t.Scale : null,
                    null, t.IsRecord ? t.Name : null, null, t.IsRecord ? null : t.Name, t.MaxLength > 0 ? t.MaxLength : 0);
            if (unit.ReturnType != null) Arg(null, 0, unit.ReturnType, "OUT", null);
            for (int i = 0; i < unit.Params.Count; i++)
            {
                var p = unit.Params[i];
                Arg(p.Name, i + 1, p.Type, p.Mode == ParamMode.In ? "IN" : p.Mode == ParamMode.Out ? "OUT" : "IN/OUT", p.Init);
            }
        }

        /// <summary>ALL_TAB_COLUMNS of a table or view, with the table's primary and foreign keys.</summary>
        void Columns(string owner, string table, string createSql)
        {
            // Only primary key, unique and foreign key constraints are listed here. Oracle also
            // lists NOT NULL and CHECK constraints in ALL_CONSTRAINTS, with type C.
            var pk = new List<string>();
            foreach (var c in Rows($"SELECT cid, name, type, \"notnull\", dflt_value, pk FROM pragma_table_info('{table.Replace("'", "''")}', '{owner}') ORDER BY cid"))
            {
                string decl = ((string)c[2]).ToUpperInvariant();
                var m = Regex.Match(decl, @"^([A-Z_ 0-9]*?)\s*(?:\((\d+)(?:\s*,\s*(\d+))?\))?$");
                string type = m.Success && m.Groups[1].Value.Length > 0 ? m.Groups[1].Value.Trim() : decl.Length > 0 ? decl : "VARCHAR2";
                object p = m.Groups[2].Success ? long.Parse(m.Groups[2].Value) : null, sc = m.Groups[3].Success ? long.Parse(m.Groups[3].Value) : null;
                bool number = type == "NUMBER" || type == "INTEGER";
                long length = number ? 22 : type == "DATE" ? 7 : p is long l ? l : 4000;
                Add("ALL_TAB_COLUMNS", owner, table, c[1], type, null, null, length, number ? p : null, number ? (sc ?? (p != null ? 0L : null)) : null,
                    Convert.ToInt64(c[3]) != 0 || Convert.ToInt64(c[5]) != 0 ? "N" : "Y", Convert.ToInt64(c[0]) + 1, c[4], number || type == "DATE" ? 0 : length, number || type == "DATE" ? null : "B", "NO");
                if (Convert.ToInt64(c[5]) > 0) pk.Add((string)c[1]);
            }
            if (createSql == null) return;
            foreach (var ix in Rows($"SELECT name, \"unique\", origin FROM pragma_index_list('{table.Replace("'", "''")}', '{owner}')"))
            {
                string origin = (string)ix[2], ixName = ((string)ix[0]).StartsWith("sqlite_") ? null : ((string)ix[0]).ToUpperInvariant();
                var cols = Rows($"SELECT name FROM pragma_index_info('{((string)ix[0]).Replace("'", "''")}', '{owner}') ORDER BY seqno").Select(r => ((string)r[0]).ToUpperInvariant()).ToList();
                if (origin == "u")
                {
                    // Unnamed constraints get names built from the table here, such as
                    // SYS_C_ORDERS_PK for a table ORDERS. Oracle names them SYS_C followed by a
                    // number.
                    ixName ??= $"SYS_C_{table}_U{cols.FirstOrDefault()}";
                    Add("ALL_CONSTRAINTS", owner, ixName, "U", table, null, null, null, null, "ENABLED", owner, ixName);
                    for (int i = 0; i < cols.Count; i++) Add("ALL_CONS_COLUMNS", owner, ixName, table, cols[i], i + 1);
                }
                if (origin == "pk") continue;
                Add("ALL_INDEXES", owner, ixName, "NORMAL", owner, table, "TABLE", Convert.ToInt64(ix[1]) != 0 ? "UNIQUE" : "NONUNIQUE", "VALID", origin == "c" ? "N" : "Y", null);
                for (int i = 0; i < cols.Count; i++) Add("ALL_IND_COLUMNS", owner, ixName, owner, table, cols[i], i + 1, "ASC");
            }
            string pkName = null;
            if (pk.Count > 0)
            {
                var named = Regex.Match(createSql, @"CONSTRAINT\s+""?(\w+)""?\s+PRIMARY\s+KEY", RegexOptions.IgnoreCase);
                pkName = named.Success ? named.Groups[1].Value.ToUpperInvariant() : $"SYS_C_{table}_PK";
                Add("ALL_CONSTRAINTS", owner, pkName, "P", table, null, null, null, null, "ENABLED", owner, pkName);
                for (int i = 0; i < pk.Count; i++) Add("ALL_CONS_COLUMNS", owner, pkName, table, pk[i], i + 1);
                Add("ALL_INDEXES", owner, pkName, "NORMAL", owner, table, "TABLE", "UNIQUE", "VALID", "N", null);
                for (int i = 0; i < pk.Count; i++) Add("ALL_IND_COLUMNS", owner, pkName, owner, table, pk[i], i + 1, "ASC");
            }
            foreach (var fk in Rows($"SELECT id, seq, \"table\", \"from\", on_delete FROM pragma_foreign_key_list('{table.Replace("'", "''")}', '{owner}') ORDER BY id, seq").GroupBy(r => r[0]))
            {
                string from = (string)fk.First()[3], target = ((string)fk.First()[2]).ToUpperInvariant();
                var named = Regex.Match(createSql, $@"CONSTRAINT\s+""?(\w+)""?\s+FOREIGN\s+KEY\s*\(\s*""?{Regex.Escape(from)}\b|\b{Regex.Escape(from)}\b[^,]*?\bCONSTRAINT\s+""?(\w+)""?\s+REFERENCES\b", RegexOptions.IgnoreCase);
                string fkName = named.Success ? (named.Groups[1].Success ? named.Groups[1] : named.Groups[2]).Value.ToUpperInvariant() : $"SYS_C_{table}_FK{fk.Key}";
                var targetSql = Rows($"SELECT sql FROM \"{owner}\".sqlite_master WHERE name = '{target}'").FirstOrDefault()?[0] as string ?? "";
                var targetPk = Regex.Match(targetSql, @"CONSTRAINT\s+""?(\w+)""?\s+PRIMARY\s+KEY", RegexOptions.IgnoreCase);
                Add("ALL_CONSTRAINTS", owner, fkName, "R", table, null, owner, targetPk.Success ? targetPk.Groups[1].Value.ToUpperInvariant() : $"SYS_C_{target}_PK",
                    (string)fk.First()[4] == "CASCADE" ? "CASCADE" : "NO ACTION", "ENABLED", null, null);
                int pos = 0;
                foreach (var col in fk) Add("ALL_CONS_COLUMNS", owner, fkName, table, ((string)col[3]).ToUpperInvariant(), ++pos);
            }
        }

        List<object[]> Rows(string sql)
        {
            using var c = new SqliteCommand(sql, _db);
            using var r = c.ExecuteReader();
            var rows = new List<object[]>();
            while (r.Read()) { var row = new object[r.FieldCount]; r.GetValues(row); for (int i = 0; i < row.Length; i++) if (row[i] is DBNull) row[i] = null; rows.Add(row); }
            return rows;
        }

        void Add(string view, params object[] values)
        {
            using var c = new SqliteCommand($"INSERT INTO temp.{view} VALUES ({string.Join(", ", values.Select((_, i) => "$" + i))})", _db);
            for (int i = 0; i < values.Length; i++) c.Parameters.AddWithValue("$" + i, ToSqlite(values[i]));
            c.ExecuteNonQuery();
        }
    }
}
