// Stand-in for the Oracle database's PL/SQL engine (not the real thing): runs one unit's body statement by
// statement (SQL, assignments, DBMS_OUTPUT, IF, loops, RETURN, RAISE, exception handlers); expressions are
// evaluated by the SQL host (SQLite); anything else fails with an ORA- error naming the statement.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace OracleDb.Plsql
{
    /// <summary>A variable (or a record field) of a running frame.</summary>
    public sealed class PlsqlVariable
    {
        public string Name;
        public PlsqlType Type;
        public PlsqlDecl Decl;
        /// <summary>
        /// Numbers are held as long or double, so values beyond about 15 significant digits lose
        /// precision here, unlike Oracle's NUMBER, which keeps up to 38 decimal digits.
        /// </summary>
        public object Value;                    // null, long, double, string or bool
        public List<PlsqlVariable> Fields;      // record variables
        public List<PlsqlVariable> Elements;    // collection variables (null: an uninitialized nested table or varray)
        public int Slot;

        public PlsqlVariable(string name, PlsqlType type, PlsqlDecl decl = null)
        {
            Name = name; Type = type; Decl = decl;
            if (type.IsRecord) Fields = type.Fields.Select(f => new PlsqlVariable(f.Name, f.Type)).ToList();
            Reset();
        }

        internal void Reset()
        {
            Value = null;
            if (Fields != null) foreach (var f in Fields) f.Value = null;
            Elements = Type.Kind == "associative array" ? new List<PlsqlVariable>() : null;
        }

        /// <summary>Element n (1-based) of a collection; an associative array grows to take a new index.</summary>
        public PlsqlVariable Element(long n, bool grow = false)
        {
            if (Elements == null) throw new PlsqlException(6531, "Reference to uninitialized collection");
            // An associative array is a dense list indexed from 1 here. Writing index 5 into an
            // empty one first adds four NULL elements, so COUNT becomes 5. Oracle keeps
            // associative arrays sparse (COUNT 1) and also allows string and non-positive keys.
            if (grow && Type.Kind == "associative array") while (Elements.Count < n) Add(null);
            // Reading an associative array index that does not exist raises ORA-06533 here, while
            // Oracle raises NO_DATA_FOUND (ORA-01403) for a missing key.
            if (n < 1 || n > Elements.Count) throw new PlsqlException(6533, "Subscript beyond count") { Name = "SUBSCRIPT_BEYOND_COUNT" };
            return Elements[(int)n - 1];
        }

        internal void Add(object value)
        {
            var e = new PlsqlVariable($"({Elements.Count + 1})", Type.ElementType);
            if (value != null) e.Assign(value);
            Elements.Add(e);
        }

        public PlsqlVariable Field(string name) => Fields?.FirstOrDefault(f => f.Name.Equals(name, StringComparison.OrdinalIgnoreCase));

        /// <summary>Stores a value converted to the variable's type (ORA-06502 when it does not fit).</summary>
        public void Assign(object v)
        {
            if (Type.IsComposite) throw new PlsqlException(6550, $"PLS-00382: expression is of wrong type for {Name}");
            Value = Convert(v, Type);
        }

        /// <summary>Stores a value typed by a user (debugger): 'text' or text for strings, TRUE/FALSE, numbers, NULL.</summary>
        public void AssignText(string text)
        {
            text = text?.Trim();
            if (text == null || text.Equals("NULL", StringComparison.OrdinalIgnoreCase)) { Assign(null); return; }
            if (text.Length >= 2 && text[0] == '\'' && text[^1] == '\'') text = text[1..^1].Replace("''", "'");
            Assign(text);
        }

        /// <summary>The value as the debugger shows it (null when NULL).</summary>
        public string Text => PlsqlRunner.ToText(Value);

        static object Convert(object v, PlsqlType t)
        {
            if (v == null || v is DBNull || (v is string es && es.Length == 0)) return null;
            switch (t.Name)
            {
                case "BOOLEAN":
                    if (v is bool) return v;
                    if (v is string bs) { if (bs.Equals("TRUE", StringComparison.OrdinalIgnoreCase)) return true; if (bs.Equals("FALSE", StringComparison.OrdinalIgnoreCase)) return false; throw ValueError("not a BOOLEAN"); }
                    return System.Convert.ToDouble(v, CultureInfo.InvariantCulture) != 0;
                case "NUMBER": case "PLS_INTEGER": case "BINARY_DOUBLE":
                    {
                        double d;
                        if (v is bool) throw ValueError("wrong type");
                        if (v is string s) { if (!double.TryParse(s.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out d)) throw ValueError("character to number conversion error"); }
                        else d = System.Convert.ToDouble(v, CultureInfo.InvariantCulture);
                        if (t.Name == "PLS_INTEGER") d = Math.Round(d, MidpointRounding.AwayFromZero);
                        if (t.Scale >= 0 && t.Name == "NUMBER")
                        {
                            // Rounding stops at 15 decimal places, while an Oracle NUMBER scale
                            // can be larger. For NUMBER(20,18), only 15 digits after the point
                            // survive here.
                            d = Math.Round(d, Math.Min(t.Scale, 15), MidpointRounding.AwayFromZero);
                            if (t.Precision > 0 && Math.Abs(d) >= Math.Pow(10, t.Precision - t.Scale)) throw ValueError("number precision too large");
                        }
                        return d == Math.Floor(d) && Math.Abs(d) < 1e15 ? (object)(long)d : d;
                    }
                default:
                    {
                        var s = PlsqlRunner.ToText(v);
                        if (t.MaxLength > 0 && s.Length > t.MaxLength) throw ValueError("character string buffer too small");
                        return s;
                    }
            }
        }

        static PlsqlException ValueError(string what) => new PlsqlException(6502, "PL/SQL: numeric or value error: " + what) { Name = "VALUE_ERROR" };
    }

    /// <summary>One running unit: its variables and the line it is on.</summary>
    public sealed class PlsqlFrame
    {
        public PlsqlUnit Unit;
        public List<PlsqlVariable> Variables = new();
        public int Line;
        public bool RestartRequested;           // set by a debugger (pop frame): the unit starts again
        public PlsqlFrame Caller;
        internal List<PlsqlVariable> Locals = new();     // loop indexes
        internal PlsqlException Error;                  // SQLERRM / SQLCODE inside a handler
        internal long RowCount;

        public PlsqlFrame Globals;              // the package variables of a package subprogram
        internal bool ReturnedValue;

        public PlsqlVariable Find(string name) =>
            Locals.LastOrDefault(v => v.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
            ?? Variables.FirstOrDefault(v => v.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
            ?? Globals?.Find(name);
    }

    public sealed class PlsqlResult
    {
        public List<string> Output = new();
        public Dictionary<string, object> OutValues = new(StringComparer.OrdinalIgnoreCase);
        public object ReturnValue;
        public PlsqlException Error;
    }

    public sealed class PlsqlRunner
    {
        readonly IPlsqlSqlHost _sql;
        readonly IPlsqlDebugHook _hook;
        readonly StringBuilder _partLine = new();
        PlsqlResult _res;
        readonly Dictionary<string, PlsqlUnit> _units = new();
        readonly List<(BlockStmt Block, PlsqlFrame Frame)> _handlers = new();      // blocks with handlers being run, and their frames
        readonly Dictionary<PlsqlUnit, PlsqlFrame> _packages = new();

        sealed class ExitSignal : Exception { }
        sealed class ReturnSignal : Exception { }
        sealed class RestartSignal : Exception { public PlsqlFrame Frame; }

        /// <summary>Unwinds to the frame (this one or a caller) a debugger asked to start again.</summary>
        static void CheckRestart(PlsqlFrame f)
        {
            for (var g = f; g != null; g = g.Caller)
                if (g.RestartRequested) throw new RestartSignal { Frame = g };
        }

        static readonly Dictionary<string, int> s_named = new(StringComparer.OrdinalIgnoreCase)
        {
            ["NO_DATA_FOUND"] = 1403, ["TOO_MANY_ROWS"] = 1422, ["ZERO_DIVIDE"] = 1476, ["VALUE_ERROR"] = 6502,
            ["DUP_VAL_ON_INDEX"] = 1, ["INVALID_NUMBER"] = 1722, ["CASE_NOT_FOUND"] = 6592, ["COLLECTION_IS_NULL"] = 6531,
            ["SUBSCRIPT_OUTSIDE_LIMIT"] = 6532, ["SUBSCRIPT_BEYOND_COUNT"] = 6533,
        };

        public PlsqlRunner(IPlsqlSqlHost sql, IPlsqlDebugHook hook = null) { _sql = sql; _hook = hook; }

        /// <summary>The frame built for a unit (variables in slot order: parameters, declarations, then _return).</summary>
        public static PlsqlFrame CreateFrame(PlsqlUnit unit)
        {
            var f = new PlsqlFrame { Unit = unit };
            foreach (var d in unit.Params.Concat(unit.Decls)) f.Variables.Add(new PlsqlVariable(d.Name, d.Type, d) { Slot = f.Variables.Count });
            if (unit.ReturnType != null) f.Variables.Add(new PlsqlVariable("_return", unit.ReturnType) { Slot = f.Variables.Count });
            return f;
        }

        /// <summary>Runs the unit with the given argument values (by parameter name; strings are converted).</summary>
        public PlsqlResult Run(PlsqlUnit unit, IDictionary<string, object> args, PlsqlFrame frame = null)
        {
            _res = new PlsqlResult();
            frame ??= CreateFrame(unit);
            try
            {
                if (unit.Package?.Kind == "PackageBody") frame.Globals = PackageState(unit.Package);
                Call(frame, args);
                foreach (var v in frame.Variables)
                    if (v.Decl != null && v.Decl.IsParam && v.Decl.Mode != ParamMode.In) _res.OutValues[v.Name] = v.Value;
                _res.ReturnValue = frame.Find("_return")?.Value;
            }
            catch (PlsqlException e) { _res.Error = e.Code == 6510 && e.Name != null ? new PlsqlException(6510, "PL/SQL: unhandled user-defined exception") : e; }
            if (_partLine.Length > 0) { _res.Output.Add(_partLine.ToString()); _partLine.Clear(); }
            return _res;
        }

        void Call(PlsqlFrame frame, IDictionary<string, object> args)
        {
            args = new Dictionary<string, object>(args ?? new Dictionary<string, object>(), StringComparer.OrdinalIgnoreCase);
            var unit = frame.Unit;
            var host = _sql as IPlsqlSchemaHost;
            string callerSchema = host?.Schema;
            if (host != null && unit.Schema != null && unit.Schema != callerSchema) host.Schema = unit.Schema;
            try
            {
                while (true)
                {
                    try
                    {
                        frame.Line = unit.Body.Body.Count > 0 ? unit.Body.Body[0].Line : unit.Body.Line;
                        _hook?.Enter(frame);
                        Init(frame, args);
                        CheckRestart(frame);
                        try { ExecBlock(unit.Body, frame); }
                        catch (ReturnSignal) { }
                        break;
                    }
                    catch (RestartSignal r) when (r.Frame == frame) { frame.RestartRequested = false; }
                }
            }
            finally
            {
                _hook?.Exit(frame);
                if (host != null && host.Schema != callerSchema) host.Schema = callerSchema;
            }
        }

        /// <summary>A call statement: the called unit runs in its own frame; OUT arguments are copied back.</summary>
        void CallUnit(CallStmt c, PlsqlFrame f)
        {
            var dot = c.Name.LastIndexOf('.');
            if (dot > 0 && f.Find(c.Name[..dot]) is PlsqlVariable coll && coll.Type.IsCollection) { Method(coll, c.Name[(dot + 1)..], c.Args, f); return; }
            Invoke(Resolve(c.Name, f) ?? throw new PlsqlException(6550, $"line {c.Line}, column {c.Column}: PLS-00201: identifier '{c.Name}' must be declared"), c.Name, c.Args, f);
        }

        /// <summary>The unit a name calls: a subprogram declared in the running unit (or beside it), a stored unit, a package subprogram; or null.</summary>
        PlsqlUnit Resolve(string name, PlsqlFrame f)
        {
            for (var u = f.Unit; u != null; u = u.Package)
                if (u.Subprograms.FirstOrDefault(x => x.Name == name || (u.Kind == "PackageBody" && u.Name + "." + x.Name == name)) is PlsqlUnit local) return local;
            string src = (_sql as IPlsqlUnitResolver)?.GetUnitSource(name);
            if (src == null) return null;
            if (!_units.TryGetValue(src, out var unit)) _units[src] = unit = PlsqlUnit.Parse(src, (_sql as IPlsqlSchemaHost)?.OwnerOf(name));
            string last = name[(name.LastIndexOf('.') + 1)..];
            return unit.Kind != "PackageBody" ? unit
                : unit.Subprograms.FirstOrDefault(x => x.Name == last) ?? throw new PlsqlException(6550, $"PLS-00302: component '{last}' must be declared");
        }

        /// <summary>Runs a called unit in its own frame; OUT arguments are copied back. Returns the frame.</summary>
        PlsqlFrame Invoke(PlsqlUnit unit, string name, List<string> callArgs, PlsqlFrame f)
        {
            unit.Schema ??= f.Unit.Schema;
            var frame = CreateFrame(unit);
            frame.Caller = f;
            if (unit.Package?.Kind == "PackageBody") frame.Globals = PackageState(unit.Package);
            else if (unit.Package != null)
            {
                // a local subprogram sees the variables of the running frame of the unit it is declared in
                for (var g = f; g != null; g = g.Globals ?? g.Caller)
                    if (g.Unit == unit.Package) { frame.Globals = g; break; }
            }
            var args = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            var outs = new List<(PlsqlVariable Target, string Param)>();
            for (int i = 0; i < callArgs.Count; i++)
            {
                var m = System.Text.RegularExpressions.Regex.Match(callArgs[i], @"^\s*(\w+)\s*=>(.*)$", System.Text.RegularExpressions.RegexOptions.Singleline);
                var p = m.Success ? unit.Params.FirstOrDefault(x => x.Name.Equals(m.Groups[1].Value, StringComparison.OrdinalIgnoreCase)) : i < unit.Params.Count ? unit.Params[i] : null;
                if (p == null) throw new PlsqlException(6550, $"PLS-00306: wrong number or types of arguments in call to '{name}'");
                string expr = m.Success ? m.Groups[2].Value : callArgs[i];
                if (p.Mode != ParamMode.In) outs.Add((Target(expr.Trim(), f), p.Name));
                if (p.Mode != ParamMode.Out) args[p.Name] = Eval(expr, f);
            }
            Call(frame, args);
            foreach (var (target, param) in outs) target.Assign(frame.Find(param).Value);
            return frame;
        }

        /// <summary>A stored function called in an expression: its RETURN value.</summary>
        object CallFunction(PlsqlUnit unit, string name, List<string> args, PlsqlFrame f)
        {
            if (unit.ReturnType == null) throw new PlsqlException(6550, $"PLS-00222: no function with name '{name}' exists in this scope");
            var callee = Invoke(unit, name, args, f);
            var ret = callee.Find("_return");
            if (ret.Value == null && !callee.ReturnedValue) throw new PlsqlException(6503, "PL/SQL: Function returned without value");
            return ret.Value;
        }

        void Init(PlsqlFrame f, IDictionary<string, object> args)
        {
            f.Locals.Clear();
            foreach (var v in f.Variables)
            {
                v.Reset();
                var d = v.Decl;
                if (d == null || v.Fields != null) continue;
                try
                {
                    if (d.IsParam && d.Mode != ParamMode.Out && args.TryGetValue(d.Name, out var a)) v.Assign(a);
                    else if (d.Init != null && v.Type.IsCollection) Construct(v, d.Init, f);
                    else if (d.Init != null && !(d.IsParam && d.Mode == ParamMode.Out)) v.Assign(Eval(d.Init, f));
                }
                catch (PlsqlException e) { e.Line = d.Line; throw; }
            }
        }

        void ExecStmts(List<Stmt> list, PlsqlFrame f)
        {
            foreach (var s in list)
            {
                f.Line = s.Line;
                _hook?.Statement(f);
                CheckRestart(f);
                try { Exec(s, f); }
                catch (PlsqlException e) when (!e.Reported)
                {
                    e.Reported = true; e.Line = s.Line;
                    var catcher = _handlers.LastOrDefault(b => Handler(b.Block, e).Body != null);
                    e.Caught = catcher.Block != null;
                    if (e.Caught) { e.CatchFrame = catcher.Frame; e.CatchLine = Handler(catcher.Block, e).Body.FirstOrDefault()?.Line ?? catcher.Block.Line; }
                    _hook?.Error(f, e);
                    CheckRestart(f);
                    throw;
                }
            }
        }

        void Exec(Stmt s, PlsqlFrame f)
        {
            switch (s)
            {
                case NullStmt: break;
                case BlockStmt b: ExecBlock(b, f); break;
                case AssignStmt a:
                    {
                        var t = Target(a.Target, f, true);
                        if (t.Type.IsCollection) Construct(t, a.Expr, f);
                        else if (t.Fields != null) throw new PlsqlException(6550, $"PLS-00382: expression is of wrong type");
                        else t.Assign(Eval(a.Expr, f));
                        break;
                    }
                case PutStmt p:
                    _partLine.Append(ToText(Eval(p.Expr, f)));
                    if (p.NewLine) { _res.Output.Add(_partLine.ToString()); _partLine.Clear(); }
                    break;
                case IfStmt i:
                    foreach (var (cond, body) in i.Branches)
                        if (Cond(cond, f)) { ExecStmts(body, f); return; }
                    if (i.Else != null) ExecStmts(i.Else, f);
                    else if (i.IsCase) throw new PlsqlException(6592, "CASE not found while executing CASE statement") { Name = "CASE_NOT_FOUND" };
                    break;
                case LoopStmt l: Loop(l, f); break;
                case ExitStmt x: if (x.When == null || Cond(x.When, f)) throw new ExitSignal(); break;
                case ReturnStmt r:
                    if (r.Expr != null) { (f.Find("_return") ?? throw new PlsqlException(6550, "PLS-00372: RETURN with a value in a procedure")).Assign(Eval(r.Expr, f)); f.ReturnedValue = true; }
                    throw new ReturnSignal();
                case RaiseStmt r:
                    if (r.Code != null)
                    {
                        // Any number becomes the error code with its sign dropped, so -20001 gives
                        // 20001. There is no check for the -20000 to -20999 range that Oracle's
                        // RAISE_APPLICATION_ERROR enforces with ORA-21000.
                        long code = Math.Abs(System.Convert.ToInt64(Eval(r.Code, f), CultureInfo.InvariantCulture));
                        throw new PlsqlException((int)code, ToText(Eval(r.Message, f)));
                    }
                    if (r.Name == null) throw f.Error != null ? new PlsqlException(f.Error.Code, f.Error.Message[11..]) { Name = f.Error.Name } : new PlsqlException(6550, "PLS-00367: a RAISE statement with no exception name must be inside an exception handler");
                    throw s_named.TryGetValue(r.Name, out int c) ? new PlsqlException(c, r.Name.ToLowerInvariant().Replace('_', ' ')) { Name = r.Name }
                        : f.Unit.ExceptionCodes.TryGetValue(r.Name, out int uc) ? new PlsqlException(uc, "user-defined exception") { Name = r.Name }
                        : new PlsqlException(6510, "User-Defined Exception") { Name = r.Name };
                case SqlStmt q: Sql(q, f); break;
                case CallStmt call: CallUnit(call, f); break;
                default: throw new PlsqlException(6550, $"line {s.Line}, column {s.Column}: PLS-00103: statement not supported by the stand-in PL/SQL engine: {s.Text}");
            }
        }

        static (List<string> Names, List<Stmt> Body) Handler(BlockStmt b, PlsqlException e) =>
            b.Handlers.FirstOrDefault(x => x.Names.Any(n => n == "OTHERS" || n == e.Name || (s_named.TryGetValue(n, out int c) && c == e.Code) || (b.Codes.TryGetValue(n, out int u) && u == e.Code)));

        void ExecBlock(BlockStmt b, PlsqlFrame f)
        {
            if (b.Handlers != null) _handlers.Add((b, f));
            try { ExecStmts(b.Body, f); }
            catch (PlsqlException e) when (b.Handlers != null)
            {
                _handlers.Remove((b, f));
                var h = Handler(b, e);
                if (h.Body == null) throw;
                var prev = f.Error; f.Error = e;
                try { ExecStmts(h.Body, f); } finally { f.Error = prev; }
            }
            finally { _handlers.Remove((b, f)); }
        }

        void Loop(LoopStmt l, PlsqlFrame f)
        {
            PlsqlVariable idx = null; long from = 0, to = 0;
            if (l.Var != null)
            {
                from = System.Convert.ToInt64(Eval(l.From, f) ?? 0L, CultureInfo.InvariantCulture);
                to = System.Convert.ToInt64(Eval(l.To, f) ?? 0L, CultureInfo.InvariantCulture);
                idx = new PlsqlVariable(l.Var, new PlsqlType { Name = "PLS_INTEGER" });
                f.Locals.Add(idx);
            }
            try
            {
                for (long i = l.Reverse ? to : from; ; i += l.Reverse ? -1 : 1)
                {
                    if (idx != null) { if (l.Reverse ? i < from : i > to) break; idx.Value = i; }
                    if (l.While != null && !Cond(l.While, f)) break;
                    ExecStmts(l.Body, f);
                }
            }
            catch (ExitSignal) { }
            finally { if (idx != null) f.Locals.Remove(idx); }
        }

        void Sql(SqlStmt q, PlsqlFrame f)
        {
            var binds = new Dictionary<string, object>();
            string sql = Bind(q.Sql, f, binds, false);
            if (q.Into == null) { f.RowCount = _sql.Execute(sql, binds); return; }
            var rows = _sql.Query(sql, binds);
            if (rows.Count == 0) throw new PlsqlException(1403, "no data found") { Name = "NO_DATA_FOUND" };
            if (rows.Count > 1) throw new PlsqlException(1422, "exact fetch returns more than requested number of rows") { Name = "TOO_MANY_ROWS" };
            var targets = q.Into.Select(t => Target(t, f, true)).ToList();
            if (targets.Any(t => t.Type.IsCollection)) throw new PlsqlException(6550, "PLS-00382: expression is of wrong type");
            if (targets.Count == 1 && targets[0].Fields != null) targets = targets[0].Fields;
            // Columns and INTO targets are paired only up to the shorter count, and the rest is
            // ignored. Two columns into three variables leave the third unchanged, whereas Oracle
            // rejects such a mismatch with a not-enough-values or too-many-values error.
            for (int i = 0; i < targets.Count && i < rows[0].Length; i++) targets[i].Assign(rows[0][i]);
            f.RowCount = 1;
        }

        /// <summary>The variables of a package, set up at its first use in the run.</summary>
        PlsqlFrame PackageState(PlsqlUnit package)
        {
            if (package == null) return null;
            if (!_packages.TryGetValue(package, out var g))
            {
                _packages[package] = g = CreateFrame(package);
                Init(g, new Dictionary<string, object>());
            }
            return g;
        }

        /// <summary>A collection from a constructor TYPE(a, b, ...) or another collection variable.</summary>
        void Construct(PlsqlVariable v, string expr, PlsqlFrame f)
        {
            var toks = PlsqlLexer.Tokenize(expr);
            if (toks.Count == 1 && f.Find(toks[0].Text) is PlsqlVariable src && src.Type == v.Type)
            {
                v.Elements = src.Elements == null ? null : new List<PlsqlVariable>();
                foreach (var e in src.Elements ?? new List<PlsqlVariable>()) v.Add(e.Value);
                return;
            }
            if (toks.Count < 3 || !toks[0].Is(v.Type.Name) || !toks[1].Is("(") || !toks[^1].Is(")"))
                throw new PlsqlException(6550, $"PLS-00382: expression is of wrong type for {v.Name}");
            v.Elements = new List<PlsqlVariable>();
            int depth = 0, a = toks[2].Start;
            for (int i = 2; i < toks.Count; i++)
            {
                if (toks[i].Is("(")) depth++;
                else if ((toks[i].Is(")") && depth-- == 0) || (toks[i].Is(",") && depth == 0))
                {
                    if (toks[i].Start > a) v.Add(Eval(expr[a..toks[i].Start], f));
                    a = toks[i].End;
                }
            }
            if (v.Type.Kind == "varray" && v.Type.MaxLength > 0 && v.Elements.Count > v.Type.MaxLength) throw new PlsqlException(6532, "Subscript outside of limit");
        }

        /// <summary>Collection methods used as statements: EXTEND, DELETE, TRIM.</summary>
        void Method(PlsqlVariable c, string name, List<string> args, PlsqlFrame f)
        {
            long n = args.Count > 0 ? System.Convert.ToInt64(Eval(args[0], f), CultureInfo.InvariantCulture) : 1;
            switch (name)
            {
                case "EXTEND":
                    if (c.Elements == null) throw new PlsqlException(6531, "Reference to uninitialized collection");
                    if (c.Type.Kind == "varray" && c.Type.MaxLength > 0 && c.Elements.Count + n > c.Type.MaxLength) throw new PlsqlException(6532, "Subscript outside of limit");
                    // EXTEND here takes only a count and adds NULL elements. Oracle's two-argument
                    // EXTEND(n, i), which copies element i into each new slot, has its second
                    // argument ignored.
                    for (long i = 0; i < n; i++) c.Add(null);
                    break;
                // DELETE ignores its arguments and empties the whole collection, and on a NULL
                // collection it does nothing. Oracle's DELETE(n) and DELETE(m, n) remove only
                // those elements, and a NULL collection raises COLLECTION_IS_NULL.
                case "DELETE": if (c.Elements != null) c.Elements.Clear(); break;
                case "TRIM":
                    // TRIM on a NULL collection raises ORA-06533 here, rather than
                    // COLLECTION_IS_NULL (ORA-06531) as in Oracle.
                    if (c.Elements == null || c.Elements.Count < n) throw new PlsqlException(6533, "Subscript beyond count");
                    c.Elements.RemoveRange(c.Elements.Count - (int)n, (int)n);
                    break;
                default: throw new PlsqlException(6550, $"PLS-00302: component '{name}' must be declared");
            }
        }

        PlsqlVariable Target(string name, PlsqlFrame f, bool allowRecord = false)
        {
            int paren = name.IndexOf('(');
            if (paren > 0 && name.EndsWith(")") && f.Find(name[..paren]) is PlsqlVariable coll && coll.Type.IsCollection)
                return coll.Element(System.Convert.ToInt64(Eval(name[(paren + 1)..^1], f), CultureInfo.InvariantCulture), true);
            var parts = name.Split('.');
            var v = f.Find(parts[0]);
            if (v != null && parts.Length == 2) v = v.Field(parts[1]);
            if (v == null || parts.Length > 2) throw new PlsqlException(6550, $"PLS-00201: identifier '{name}' must be declared");
            if (v.Decl != null && (v.Decl.IsConstant || (v.Decl.IsParam && v.Decl.Mode == ParamMode.In)))
                throw new PlsqlException(6550, $"PLS-00363: expression '{name}' cannot be used as an assignment target");
            if (v.Fields != null && !allowRecord) throw new PlsqlException(6550, $"PLS-00382: expression is of wrong type");
            return v;
        }

        bool Cond(string expr, PlsqlFrame f) => Truth(Eval($"CASE WHEN ({expr}) THEN 1 ELSE 0 END", f));

        static bool Truth(object v) => v is bool b ? b : v != null && System.Convert.ToDouble(v, CultureInfo.InvariantCulture) != 0;

        object Eval(string expr, PlsqlFrame f)
        {
            var binds = new Dictionary<string, object>();
            string e = Bind(expr, f, binds);
            var t = e.Trim();
            if (t.StartsWith(":b") && binds.TryGetValue(t[1..], out var direct)) return direct;
            return _sql.EvaluateScalar(e, binds);
        }

        /// <summary>Replaces the variables of an expression or statement by :bN binds.</summary>
        string Bind(string text, PlsqlFrame f, Dictionary<string, object> binds, bool plsql = true)
        {
            var toks = PlsqlLexer.Tokenize(text);
            var sb = new StringBuilder();
            int pos = 0;
            for (int i = 0; i < toks.Count; i++)
            {
                var t = toks[i];
                if (t.Kind != TokKind.Word || (i > 0 && toks[i - 1].Is("."))) continue;
                object value = null; int last = i; bool hit = true;
                PlsqlVariable v = f.Find(t.Text.Trim('"'));
                if (v != null && v.Type.IsCollection && i + 1 < toks.Count && toks[i + 1].Is("("))
                {
                    int depth = 0, k = i + 1;
                    for (; k < toks.Count; k++) if (toks[k].Is("(")) depth++; else if (toks[k].Is(")") && --depth == 0) break;
                    if (k >= toks.Count) continue;
                    value = v.Element(System.Convert.ToInt64(Eval(text[toks[i + 2].Start..toks[k].Start], f), CultureInfo.InvariantCulture)).Value;
                    last = k;
                }
                else if (v != null && v.Type.IsCollection && i + 2 < toks.Count && toks[i + 1].Is("."))
                {
                    int count = v.Elements?.Count ?? throw new PlsqlException(6531, "Reference to uninitialized collection");
                    // Only COUNT, FIRST, LAST and LIMIT are known here. The collection methods
                    // EXISTS, NEXT and PRIOR, which Oracle provides, fail with PLS-00302.
                    value = toks[i + 2].Upper switch { "COUNT" or "LAST" => (object)(long)count, "FIRST" => count > 0 ? 1L : null, "LIMIT" => v.Type.MaxLength > 0 ? (long)v.Type.MaxLength : null, _ => throw new PlsqlException(6550, $"PLS-00302: component '{toks[i + 2].Text}' must be declared") };
                    if (count == 0 && toks[i + 2].Is("LAST")) value = null;
                    last = i + 2;
                }
                else if (v != null && v.Fields != null && i + 2 < toks.Count && toks[i + 1].Is(".") && v.Field(toks[i + 2].Text) is PlsqlVariable fld) { value = fld.Value; last = i + 2; }
                else if (v != null && !v.Type.IsComposite && !(i + 1 < toks.Count && toks[i + 1].Is("("))) value = v.Value;
                else if (t.Is("TRUE") || t.Is("FALSE")) value = t.Is("TRUE");
                else if (t.Is("SQLERRM")) value = f.Error?.Message ?? "ORA-0000: normal, successful completion";
                else if (t.Is("SQLCODE")) value = f.Error == null ? 0L : f.Error.Code == 1403 ? 100L : f.Error.Code == 6510 ? 1L : -(long)f.Error.Code;
                else if (t.Is("SQL") && i + 2 < toks.Count && toks[i + 1].Is("%") && toks[i + 2].Is("ROWCOUNT")) { value = f.RowCount; last = i + 2; }
                else if (plsql && v == null && Function(toks, i, text, f, out value, out last)) { }
                else hit = false;
                if (!hit) continue;
                string name = "b" + binds.Count;
                binds[name] = value is bool bv ? (bv ? 1L : 0L) : value;
                sb.Append(text, pos, t.Start - pos).Append(':').Append(name);
                pos = toks[last].End;
                i = last;
            }
            return sb.Append(text, pos, text.Length - pos).ToString();
        }

        /// <summary>A call of a stored function (NAME(args), PKG.NAME(args) or PKG.NAME) at token i of an expression.</summary>
        bool Function(List<Tok> toks, int i, string text, PlsqlFrame f, out object value, out int last)
        {
            value = null; last = i;
            int k = i;
            while (k + 2 < toks.Count && toks[k + 1].Is(".") && toks[k + 2].Kind == TokKind.Word) k += 2;
            bool call = k + 1 < toks.Count && toks[k + 1].Is("(");
            if (!call && k == i) return false;
            string name = string.Concat(toks.Skip(i).Take(k - i + 1).Select(x => x.Text)).ToUpperInvariant();
            var unit = Resolve(name, f);
            if (unit == null) return false;
            var args = new List<string>();
            last = k;
            if (call)
            {
                int depth = 0, a = toks[k + 1].End;
                for (last = k + 1; last < toks.Count; last++)
                {
                    if (toks[last].Is("(")) depth++;
                    else if ((toks[last].Is(")") && --depth == 0) || (toks[last].Is(",") && depth == 1))
                    {
                        if (toks[last].Start > a) args.Add(text[a..toks[last].Start]);
                        a = toks[last].End;
                        if (depth == 0) break;
                    }
                }
            }
            value = CallFunction(unit, name, args, f);
            return true;
        }

        /// <summary>Text of a value as PL/SQL's TO_CHAR gives it.</summary>
        public static string ToText(object v) => v switch
        {
            null => null,
            bool b => b ? "TRUE" : "FALSE",
            double d => d == Math.Floor(d) && Math.Abs(d) < 1e15 ? ((long)d).ToString(CultureInfo.InvariantCulture) : d.ToString("0.###############", CultureInfo.InvariantCulture),
            decimal m => m.ToString(CultureInfo.InvariantCulture),
            IFormattable x => x.ToString(null, CultureInfo.InvariantCulture),
            _ => v.ToString(),
        };
    }
}
