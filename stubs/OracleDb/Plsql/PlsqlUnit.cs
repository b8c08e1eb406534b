// Stand-in for the Oracle database's PL/SQL engine (not the real thing): a PL/SQL unit parsed into
// parameters, declarations and statements for the plain statement-by-statement runner.
using System;
using System.Collections.Generic;
using System.Linq;

namespace OracleDb.Plsql
{
    /// <summary>
    /// Parses the text of a PL/SQL procedure, function, anonymous block or package body into a
    /// PlsqlUnit holding its parameters, declarations, record and collection types and a tree of
    /// Stmt nodes. Statements it cannot model go into Unsupported and are not run, while Oracle
    /// would compile and run them.
    /// </summary>
    public enum ParamMode { In, Out, InOut }

    /// <summary>A declared type: a builtin scalar (NUMBER, VARCHAR2, ...) or a record type.</summary>
    public sealed class PlsqlType
    {
        public string Name;            // builtin name as in L$Oracle/Builtin/NAME; or the record type name
        public int Precision, Scale = -1, MaxLength;
        public List<(string Name, PlsqlType Type)> Fields;   // record types only
        public PlsqlType ElementType;                        // collection types only
        public string Kind;                                  // record, nested table, varray, associative array
        public bool IsRecord => Fields != null;
        public bool IsCollection => ElementType != null;
        public bool IsComposite => Fields != null || ElementType != null;
        public bool IsNumeric => Name == "NUMBER" || Name == "PLS_INTEGER" || Name == "BINARY_DOUBLE";
        public override string ToString() => Name;
    }

    public sealed class PlsqlDecl
    {
        public string Name;
        public PlsqlType Type;
        public string Init;            // default / initial value expression, or null
        public ParamMode Mode;
        public bool IsParam, IsConstant;
        public int Line;
    }

    public abstract class Stmt { public int Line, Column; public string Text; }
    public sealed class AssignStmt : Stmt { public string Target, Expr; }
    public sealed class PutStmt : Stmt { public string Expr; public bool NewLine; }
    public sealed class NullStmt : Stmt { }
    public sealed class IfStmt : Stmt { public List<(string Cond, List<Stmt> Body)> Branches = new(); public List<Stmt> Else; public bool IsCase; }
    public sealed class LoopStmt : Stmt { public string While, Var, From, To; public bool Reverse; public List<Stmt> Body; }
    public sealed class ExitStmt : Stmt { public string When; }
    public sealed class ReturnStmt : Stmt { public string Expr; }
    public sealed class SqlStmt : Stmt { public string Sql; public List<string> Into; }
    public sealed class RaiseStmt : Stmt { public string Code, Message, Name; }
    public sealed class BlockStmt : Stmt { public List<Stmt> Body; public List<(List<string> Names, List<Stmt> Body)> Handlers; public Dictionary<string, int> Codes; }
    public sealed class CallStmt : Stmt { public string Name; public List<string> Args; }
    public sealed class UnsupportedStmt : Stmt { }

    /// <summary>One PL/SQL unit: CREATE [OR REPLACE] PROCEDURE/FUNCTION or an anonymous block.</summary>
    public sealed class PlsqlUnit
    {
        public string Kind;            // Procedure, Function or Block (as in L$Oracle/<Kind>/...)
        public string Schema, Name;
        public string Source;          // the text without CREATE [OR REPLACE]; line numbers are unchanged
        public PlsqlType ReturnType;
        public List<PlsqlDecl> Params = new();
        public List<PlsqlDecl> Decls = new();
        public Dictionary<string, PlsqlType> Types = new(StringComparer.OrdinalIgnoreCase);
        /// <summary>User exceptions bound to an ORA- number by PRAGMA EXCEPTION_INIT.</summary>
        public Dictionary<string, int> ExceptionCodes = new(StringComparer.OrdinalIgnoreCase);
        public BlockStmt Body;
        public int FirstLine, LastLine;
        /// <summary>Statements the plain runner cannot take (what a compile reports): line, column, text.</summary>
        public List<Stmt> Unsupported = new();

        List<Tok> _t; int _p;
        Func<string, string> _columnType;

        /// <param name="columnType">Optional: the declared type (e.g. "NUMBER(8,2)") of TABLE.COLUMN for %TYPE, or null.</param>
        public static PlsqlUnit Parse(string source, string defaultSchema = null, Func<string, string> columnType = null)
        {
            var u = new PlsqlUnit { Schema = defaultSchema, _src = source, _columnType = columnType };
            u._t = PlsqlLexer.Tokenize(source);
            if (u._t.Count == 0) throw Err(1, "empty unit");
            u.FirstLine = u._t[0].Line; u.LastLine = u._t[^1].Line;
            int textStart = u._t[0].Start;
            if (u.Cur.Is("CREATE"))
            {
                u._p++;
                if (u.Cur.Is("OR")) { u._p += 2; }
                if (u.Cur.Is("EDITIONABLE") || u.Cur.Is("NONEDITIONABLE")) u._p++;
                textStart = u.Cur.Start;
            }
            u.Source = source.Substring(0, u._t[0].Start) + source.Substring(textStart);
            if (u.Cur.Is("PACKAGE") && u._t.Count > u._p + 1 && u._t[u._p + 1].Is("BODY"))
            {
                u.Kind = "PackageBody";
                u._p += 2;
                u.ParseName();
                while (!u.Cur.Is("IS") && !u.Cur.Is("AS")) u.Next();
                u._p++;
                u.ParseDecls();
                if (u.Cur.Is("BEGIN")) u.Body = u.ParseBlock();
                else { u.Body = new BlockStmt { Line = u.Cur.Line, Body = new List<Stmt>() }; u.Expect("END"); }
            }
            else if (u.Cur.Is("PROCEDURE") || u.Cur.Is("FUNCTION")) u.ParseSubprogram();
            else
            {
                u.Kind = "Block"; u.Name = "ANONYMOUS_BLOCK";
                if (u.Cur.Is("DECLARE")) { u._p++; u.ParseDecls(); }
                u.Body = u.ParseBlock();
            }
            return u;
        }

        /// <summary>The procedures and functions of a package body, or declared in a unit (they run in frames of its class).</summary>
        public List<PlsqlUnit> Subprograms = new();
        /// <summary>The package body or unit a subprogram is declared in.</summary>
        public PlsqlUnit Package;

        void ParseName()
        {
            Name = Ident(Next());
            if (Cur.Is(".")) { _p++; Schema = Name; Name = Ident(Next()); }
        }

        /// <summary>PROCEDURE|FUNCTION name [(params)] [RETURN type] IS|AS decls block; false for a forward declaration.</summary>
        bool ParseSubprogram()
        {
            Kind = Cur.Is("PROCEDURE") ? "Procedure" : "Function";
            FirstLine = Cur.Line;
            _p++;
            ParseName();
            if (Cur.Is("(")) ParseParams();
            if (Kind == "Function") { Expect("RETURN"); ReturnType = ParseType(); }
            while (!Cur.Is("IS") && !Cur.Is("AS") && !Cur.Is(";")) Next();
            if (Next().Is(";")) return false;
            ParseDecls();
            Body = ParseBlock();
            LastLine = _t[_p - 1].Line;
            return true;
        }

        Tok Cur => _p < _t.Count ? _t[_p] : throw Err(_t[^1].Line, "unexpected end of unit");
        bool AtEnd => _p >= _t.Count;
        Tok Next() { var t = Cur; _p++; return t; }
        void Expect(string s) { if (!Cur.Is(s)) throw Err(Cur.Line, $"PLS-00103: Encountered the symbol \"{Cur.Text}\" when expecting \"{s}\""); _p++; }
        static string Ident(Tok t) => t.Text.StartsWith("\"") ? t.Text.Trim('"') : t.Text.ToUpperInvariant();
        internal static PlsqlException Err(int line, string msg) => new PlsqlException(6550, $"line {line}: {msg}") { Line = line };

        void ParseParams()
        {
            Expect("(");
            while (true)
            {
                var d = new PlsqlDecl { IsParam = true, Line = Cur.Line, Name = Ident(Next()), Mode = ParamMode.In };
                if (Cur.Is("IN")) { _p++; if (Cur.Is("OUT")) { _p++; d.Mode = ParamMode.InOut; } }
                else if (Cur.Is("OUT")) { _p++; d.Mode = ParamMode.Out; }
                if (Cur.Is("NOCOPY")) _p++;
                d.Type = ParseType();
                if (Cur.Is(":=") || Cur.Is("DEFAULT")) { _p++; d.Init = ExprUntil(",", ")"); }
                Params.Add(d);
                if (Cur.Is(",")) { _p++; continue; }
                Expect(")"); break;
            }
        }

        PlsqlType ParseType()
        {
            // name%TYPE of a parameter or variable declared before, TABLE.COLUMN%TYPE through the host
            int q = _p;
            while (q + 1 < _t.Count && (_t[q].Kind == TokKind.Word || _t[q].Is(".")) && !_t[q + 1].Is("%")) q++;
            if (q + 2 < _t.Count && _t[q + 1].Is("%") && (_t[q + 2].Is("TYPE") || _t[q + 2].Is("ROWTYPE")))
            {
                int line = Cur.Line;
                string name = Text(_p, q + 1).ToUpperInvariant();
                _p = q + 3;
                var decl = Params.Concat(Decls).FirstOrDefault(d => d.Name == name);
                if (_t[q + 2].Is("TYPE") && decl != null) return decl.Type;
                string text = _t[q + 2].Is("TYPE") ? _columnType?.Invoke(name) : null;
                if (text == null) throw Err(line, $"PLS-00201: identifier '{name}' must be declared (%{_t[q + 2].Upper} is resolved only for variables and columns)");
                var sub = new PlsqlUnit { _src = text, _t = PlsqlLexer.Tokenize(text), Types = Types };
                return sub.ParseType();
            }
            var t = Next();
            if (Types.TryGetValue(t.Text, out var rec)) return rec;
            string n = t.Upper;
            var ty = new PlsqlType();
            switch (n)
            {
                case "NUMBER": case "NUMERIC": case "DECIMAL": case "DEC": case "FLOAT": case "REAL": ty.Name = "NUMBER"; break;
                case "INTEGER": case "INT": case "SMALLINT": ty.Name = "NUMBER"; ty.Precision = 38; ty.Scale = 0; break;
                // NATURAL, POSITIVE and SIMPLE_INTEGER become plain PLS_INTEGER here, which drops
                // the range and NOT NULL limits that Oracle puts on these subtypes.
                case "PLS_INTEGER": case "BINARY_INTEGER": case "NATURAL": case "POSITIVE": case "SIMPLE_INTEGER": ty.Name = "PLS_INTEGER"; break;
                // BINARY_FLOAT is treated as BINARY_DOUBLE here, whereas Oracle keeps it a
                // single-precision type.
                case "BINARY_DOUBLE": case "BINARY_FLOAT": ty.Name = "BINARY_DOUBLE"; break;
                case "VARCHAR2": case "VARCHAR": case "NVARCHAR2": case "STRING": ty.Name = "VARCHAR2"; break;
                case "CHAR": case "NCHAR": case "CHARACTER": ty.Name = "CHAR"; ty.MaxLength = 1; break;
                // LONG is mapped to CLOB here, while in PL/SQL Oracle treats LONG as a VARCHAR2
                // subtype rather than a LOB.
                case "CLOB": case "NCLOB": case "LONG": ty.Name = "CLOB"; break;
                case "DATE": ty.Name = "DATE"; break;
                case "TIMESTAMP": ty.Name = "TIMESTAMP"; break;
                case "BOOLEAN": ty.Name = "BOOLEAN"; break;
                // Any name that is not listed here and not declared with TYPE in the unit raises
                // PLS-00201, while Oracle also accepts subtypes and schema-level types.
                default: throw Err(t.Line, $"PLS-00201: identifier '{t.Text}' must be declared");
            }
            if (!AtEnd && Cur.Is("("))
            {
                _p++;
                var a = Next();
                int v = a.Kind == TokKind.Number ? int.Parse(a.Text) : 0;
                if (ty.Name == "NUMBER") ty.Precision = v; else ty.MaxLength = v;
                // VARCHAR2(10 BYTE) and VARCHAR2(10 CHAR) both give MaxLength 10 here, whereas
                // Oracle counts the first in bytes and the second in characters.
                if (Cur.Is("BYTE") || Cur.Is("CHAR")) _p++;
                if (Cur.Is(",")) { _p++; ty.Scale = int.Parse(Next().Text); }
                else if (ty.Name == "NUMBER") ty.Scale = 0;
                Expect(")");
            }
            return ty;
        }

        void ParseDecls()
        {
            while (!Cur.Is("BEGIN") && !(Kind == "PackageBody" && Cur.Is("END")))
            {
                int line = Cur.Line;
                if (Cur.Is("TYPE"))
                {
                    _p++;
                    var name = Ident(Next());
                    Expect("IS");
                    if (Cur.Is("TABLE") || Cur.Is("VARRAY") || Cur.Is("VARYING"))
                    {
                        var ct = new PlsqlType { Name = name, Kind = Cur.Is("TABLE") ? "nested table" : "varray" };
                        while (!Cur.Is("OF")) { if (Cur.Kind == TokKind.Number) ct.MaxLength = int.Parse(Cur.Text); _p++; }
                        _p++;
                        ct.ElementType = ParseType();
                        if (Cur.Is("NOT")) _p += 2;
                        if (Cur.Is("INDEX")) { ct.Kind = "associative array"; while (!Cur.Is(";")) _p++; }
                        Expect(";");
                        Types[name] = ct;
                        continue;
                    }
                    // Other TYPE forms, such as REF CURSOR, are skipped and reported as
                    // unsupported, although Oracle compiles them.
                    if (!Cur.Is("RECORD")) { SkipTo(";", line, "only RECORD and collection types are supported"); continue; }
                    _p++; Expect("(");
                    var rt = new PlsqlType { Name = name, Fields = new(), Kind = "record" };
                    while (true)
                    {
                        var fn = Ident(Next());
                        rt.Fields.Add((fn, ParseType()));
                        if (Cur.Is("NOT")) _p += 2;
                        if (Cur.Is(":=") || Cur.Is("DEFAULT")) { _p++; ExprUntil(",", ")"); }
                        if (Cur.Is(",")) { _p++; continue; }
                        Expect(")"); break;
                    }
                    Expect(";");
                    Types[name] = rt;
                    continue;
                }
                if (Cur.Is("PROCEDURE") || Cur.Is("FUNCTION"))
                {
                    var sub = new PlsqlUnit { Schema = Schema, Package = this, Source = Source, _t = _t, _src = _src, _p = _p, _columnType = _columnType, Types = new(Types, StringComparer.OrdinalIgnoreCase) };
                    bool body = sub.ParseSubprogram();
                    _p = sub._p;
                    Unsupported.AddRange(sub.Unsupported);
                    if (body) Subprograms.Add(sub);
                    continue;
                }
                if (Cur.Is("PRAGMA") && _t[_p + 1].Is("EXCEPTION_INIT") && _t[_p + 5].Is("-"))
                {
                    ExceptionCodes[Ident(_t[_p + 3])] = int.Parse(_t[_p + 6].Text);     // PRAGMA EXCEPTION_INIT(name, -code);
                    SkipTo(";", line, null);
                    continue;
                }
                if (Cur.Is("CURSOR") || Cur.Is("PRAGMA")) { SkipDecl(line); continue; }
                var d = new PlsqlDecl { Line = line, Name = Ident(Next()) };
                if (Cur.Is("EXCEPTION")) { _p++; Expect(";"); continue; }     // a user exception: RAISE and handlers take it by name
                if (Cur.Is("CONSTANT")) { _p++; d.IsConstant = true; }
                try { d.Type = ParseType(); }
                catch (PlsqlException e) { _p = Math.Min(_p, _t.Count - 1); SkipTo(";", line, e.Message[11..]); continue; }
                if (Cur.Is("NOT")) _p += 2;
                if (Cur.Is(":=") || Cur.Is("DEFAULT")) { _p++; d.Init = ExprUntil(";"); }
                Expect(";");
                Decls.Add(d);
            }
        }

        void SkipDecl(int line)
        {
            int start = _p;
            SkipTo(";", line, null);
            if (!_t[start].Is("PRAGMA")) Unsupported.Add(new UnsupportedStmt { Line = line, Column = _t[start].Column, Text = _t[start].Text + " " + _t[start + 1].Text });
        }

        void SkipTo(string sym, int line, string why)
        {
            int s = _p;
            while (!Cur.Is(sym)) _p++;
            if (why != null) Unsupported.Add(new UnsupportedStmt { Line = line, Column = _t[s].Column, Text = why });
            _p++;
        }

        string ExprUntil(params string[] stops)
        {
            int depth = 0, s = _p;
            while (!AtEnd)
            {
                var t = Cur;
                if (depth == 0 && stops.Any(x => t.Is(x))) break;
                if (t.Is("(")) depth++; else if (t.Is(")")) depth--;
                if (t.Kind == TokKind.Word && stops.Contains(t.Upper) && depth == 0) break;
                _p++;
            }
            if (_p == s) throw Err(Cur.Line, $"PLS-00103: Encountered the symbol \"{Cur.Text}\"");
            return Text(s, _p);
        }

        string Text(int from, int to) => to <= from ? "" : _src.Substring(_t[from].Start, _t[to - 1].End - _t[from].Start);
        string _src;

        BlockStmt ParseBlock()
        {
            var b = new BlockStmt { Line = Cur.Line, Column = Cur.Column, Text = "BEGIN", Codes = ExceptionCodes };
            Expect("BEGIN");
            b.Body = ParseStmts("END", "EXCEPTION");
            if (Cur.Is("EXCEPTION"))
            {
                _p++;
                b.Handlers = new();
                while (Cur.Is("WHEN"))
                {
                    _p++;
                    var names = new List<string> { Next().Upper };
                    while (Cur.Is("OR")) { _p++; names.Add(Next().Upper); }
                    Expect("THEN");
                    b.Handlers.Add((names, ParseStmts("WHEN", "END")));
                }
            }
            Expect("END");
            if (!AtEnd && Cur.Kind == TokKind.Word) _p++;
            if (!AtEnd && Cur.Is(";")) _p++;
            return b;
        }

        List<Stmt> ParseStmts(params string[] stops)
        {
            var list = new List<Stmt>();
            while (!stops.Any(s => Cur.Is(s)))
                list.Add(ParseStmt());
            return list;
        }

        Stmt ParseStmt()
        {
            var t = Cur; int s = _p;
            Stmt st;
            if (t.Is("<<")) { while (!Next().Is(">>")) { } return ParseStmt(); }
            switch (t.Upper)
            {
                case "BEGIN": return ParseBlock();
                case "IF":
                    {
                        var f = new IfStmt();
                        _p++;
                        var cond = ExprUntil("THEN"); Expect("THEN");
                        f.Branches.Add((cond, ParseStmts("ELSIF", "ELSE", "END")));
                        while (Cur.Is("ELSIF")) { _p++; cond = ExprUntil("THEN"); Expect("THEN"); f.Branches.Add((cond, ParseStmts("ELSIF", "ELSE", "END"))); }
                        if (Cur.Is("ELSE")) { _p++; f.Else = ParseStmts("END"); }
                        Expect("END"); Expect("IF"); Expect(";");
                        st = f; break;
                    }
                case "CASE":
                    {
                        var c = new IfStmt { IsCase = true };
                        _p++;
                        string selector = Cur.Is("WHEN") ? null : ExprUntil("WHEN");
                        while (Cur.Is("WHEN"))
                        {
                            _p++;
                            var cond = ExprUntil("THEN"); Expect("THEN");
                            c.Branches.Add((selector == null ? cond : $"({selector}) = ({cond})", ParseStmts("WHEN", "ELSE", "END")));
                        }
                        if (Cur.Is("ELSE")) { _p++; c.Else = ParseStmts("END"); }
                        Expect("END"); Expect("CASE"); Expect(";");
                        st = c; break;
                    }
                case "LOOP": case "WHILE": case "FOR":
                    {
                        var l = new LoopStmt();
                        _p++;
                        if (t.Is("WHILE")) l.While = ExprUntil("LOOP");
                        else if (t.Is("FOR"))
                        {
                            l.Var = Ident(Next()); Expect("IN");
                            if (Cur.Is("REVERSE")) { _p++; l.Reverse = true; }
                            l.From = ExprUntil(".."); Expect(".."); l.To = ExprUntil("LOOP");
                        }
                        Expect("LOOP");
                        l.Body = ParseStmts("END");
                        Expect("END"); Expect("LOOP");
                        if (Cur.Kind == TokKind.Word) _p++;
                        Expect(";");
                        st = l; break;
                    }
                default:
                    {
                        int depth = 0, assign = -1;
                        while (!(depth == 0 && Cur.Is(";"))) { if (Cur.Is("(")) depth++; else if (Cur.Is(")")) depth--; else if (depth == 0 && Cur.Is(":=") && assign < 0) assign = _p; _p++; }
                        int e = _p; _p++;
                        st = Simple(s, e, assign);
                        break;
                    }
            }
            st.Line = t.Line; st.Column = t.Column;
            st.Text ??= Text(s, _p).TrimEnd(';').Trim();
            if (st is UnsupportedStmt) Unsupported.Add(st);
            return st;
        }

        Stmt Simple(int s, int e, int assign)
        {
            var t = _t[s];
            if (assign > s) return new AssignStmt { Target = string.Concat(_t.Skip(s).Take(assign - s).Select(x => x.Text)).ToUpperInvariant(), Expr = Text(assign + 1, e) };
            switch (t.Upper)
            {
                case "NULL": return new NullStmt();
                case "EXIT": return new ExitStmt { When = e > s + 1 && _t[s + 1].Is("WHEN") ? Text(s + 2, e) : null };
                case "RETURN": return new ReturnStmt { Expr = e > s + 1 ? Text(s + 1, e) : null };
                // COMMIT, ROLLBACK and SAVEPOINT parse to a NullStmt, so the runner does nothing
                // for them, whereas Oracle ends or marks a transaction.
                case "COMMIT": case "ROLLBACK": case "SAVEPOINT": return new NullStmt();
                case "RAISE": return new RaiseStmt { Name = e > s + 1 ? _t[s + 1].Upper : null };
                case "RAISE_APPLICATION_ERROR":
                    {
                        var args = Args(s + 1, e);
                        return args.Count >= 2 ? new RaiseStmt { Code = args[0], Message = args[1] } : new UnsupportedStmt();
                    }
                case "SELECT": case "WITH":
                    {
                        int into = -1, from = -1, depth = 0;
                        for (int k = s; k < e; k++) { if (_t[k].Is("(")) depth++; else if (_t[k].Is(")")) depth--; else if (depth == 0 && _t[k].Is("INTO") && into < 0) into = k; else if (depth == 0 && _t[k].Is("FROM") && into >= 0 && from < 0) from = k; }
                        if (into < 0 || from < 0) return new UnsupportedStmt();
                        var targets = new List<string>(); var cur = "";
                        for (int k = into + 1; k < from; k++) { if (_t[k].Is(",")) { targets.Add(cur.ToUpperInvariant()); cur = ""; } else cur += _t[k].Text; }
                        targets.Add(cur.ToUpperInvariant());
                        return new SqlStmt { Sql = Text(s, into) + " " + Text(from, e), Into = targets };
                    }
                case "INSERT": case "UPDATE": case "DELETE": case "MERGE":
                    return new SqlStmt { Sql = Text(s, e) };
                case "DBMS_OUTPUT":
                    if (e > s + 3 && _t[s + 1].Is(".") && (_t[s + 2].Is("PUT_LINE") || _t[s + 2].Is("PUT")))
                    {
                        var args = Args(s + 3, e);
                        if (args.Count == 1) return new PutStmt { Expr = args[0], NewLine = _t[s + 2].Is("PUT_LINE") };
                    }
                    // DBMS_OUTPUT.ENABLE and DISABLE do nothing in this stub, whereas in Oracle
                    // they turn output buffering on or off.
                    if (e > s + 2 && (_t[s + 2].Is("ENABLE") || _t[s + 2].Is("DISABLE"))) return new NullStmt();
                    break;
            }
            int n = s;
            if (t.Kind == TokKind.Word)
            {
                n++;
                while (n + 1 < e && _t[n].Is(".") && _t[n + 1].Kind == TokKind.Word) n += 2;
                if (n == e || (_t[n].Is("(") && _t[e - 1].Is(")")))
                    return new CallStmt { Name = string.Concat(_t.Skip(s).Take(n - s).Select(x => x.Text)).ToUpperInvariant(), Args = Args(n, e) };
            }
            return new UnsupportedStmt();
        }

        List<string> Args(int s, int e)
        {
            var res = new List<string>();
            if (s >= e || !_t[s].Is("(") || !_t[e - 1].Is(")")) return res;
            int depth = 0, a = s + 1;
            for (int k = s + 1; k < e - 1; k++)
            {
                if (_t[k].Is("(")) depth++; else if (_t[k].Is(")")) depth--;
                else if (depth == 0 && _t[k].Is(",")) { res.Add(Text(a, k)); a = k + 1; }
            }
            if (e - 1 > a) res.Add(Text(a, e - 1));
            return res;
        }
    }
}
