// Stand-in for the Oracle database's PL/SQL debugger (not the real thing): the database side of JDWP.
// It dials the debug adapter's listener (as DBMS_DEBUG_JDWP.CONNECT_TCP does), answers the handshake and the
// commands, and reports the run of one unit by the plain PL/SQL runner as JDWP events.
// Units are classes L$Oracle/<Kind>/<SCHEMA>/<NAME>; with one method whose code index is the line number;
// variables are objects of L$Oracle/Builtin/<TYPE>; holding their text in the _value field.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using OracleDb.Plsql;

namespace OracleDb.Debugger
{
    public sealed class JdwpDebuggee : IPlsqlDebugHook, IDisposable
    {
        #region Protocol constants (JDWP; 128 is the PL/SQL extension set)
        const int IdSize = 8;
        const byte TagObject = (byte)'L', TagString = (byte)'s', TagInt = (byte)'I', TagBool = (byte)'Z', TagClass = 1;
        const byte EvSingleStep = 1, EvBreakpoint = 2, EvException = 4, EvThreadDeath = 7, EvClassPrepare = 8, EvMethodEntry = 40, EvVmStart = 90, EvVmDeath = 99;
        const byte ModCount = 1, ModThreadOnly = 3, ModClassOnly = 4, ModClassMatch = 5, ModClassExclude = 6, ModLocationOnly = 7, ModExceptionOnly = 8, ModFieldOnly = 9, ModStep = 10, ModInstanceOnly = 11;
        const short ErrInvalidThread = 10, ErrInvalidObject = 20, ErrInvalidClass = 21, ErrInvalidMethod = 23, ErrInvalidField = 25, ErrInvalidFrame = 30, ErrTypeMismatch = 34, ErrInvalidSlot = 35, ErrInvalidLength = 504, ErrNotImplemented = 99, ErrAbsentInformation = 101;
        const int StatusPrepared = 7;
        const long ThreadId = 1, ThreadGroupId = 2;
        #endregion

        #region Model
        sealed class RefType
        {
            public long Id; public string Signature; public List<Field> Fields = new(); public byte Tag = 1;
            public PlsqlUnit Unit; public List<(long Id, PlsqlUnit Code)> Methods;   // unit classes: a package body has one method per subprogram
            public PlsqlType Builtin;                          // L$Oracle/Builtin/<TYPE>;
            public PlsqlType Record;                           // record types
        }

        sealed class Field { public long Id; public string Name, Signature; public bool Static; }

        sealed class FrameInfo { public long Id, MethodId; public PlsqlFrame Frame; public RefType Class; public bool EntryPending; }

        sealed class Request
        {
            public int Id; public byte Kind, Policy;
            public List<(byte Kind, object Value)> Mods = new();
            public int StepDepth = -1, StartDepth; public PlsqlFrame StartFrame; public int StartLine;
        }

        sealed class Loc { public long Class, Method, Index; }

        /// <summary>The _values array of a collection variable.</summary>
        sealed class ElementsView { public PlsqlVariable Collection; }
        #endregion

        readonly Socket _socket;
        readonly object _gate = new(), _sendLock = new();
        readonly ManualResetEventSlim _ready = new(false);
        readonly Dictionary<long, RefType> _types = new();
        readonly Dictionary<long, object> _objects = new();
        readonly Dictionary<object, long> _objectIds = new(ReferenceEqualityComparer.Instance);
        readonly Dictionary<PlsqlVariable, ElementsView> _views = new(ReferenceEqualityComparer.Instance);
        readonly List<Request> _requests = new();
        readonly List<FrameInfo> _stack = new();
        long _nextId = 100;
        int _nextRequest = 1, _nextPacket = 1, _suspend;
        bool _detached, _exitRequested;
        string _schema;

        JdwpDebuggee(Socket socket) { _socket = socket; }

        #region Entry points
        /// <summary>Dials the adapter at host:port and does the JDWP handshake.</summary>
        public static JdwpDebuggee Connect(string host, int port)
        {
            var s = new Socket(SocketType.Stream, ProtocolType.Tcp) { NoDelay = true };
            // the adapter may be a moment late in (re)opening its listener
            for (int attempt = 0; ; attempt++)
            {
                try { s.Connect(host, port); break; }
                catch (SocketException e) when (e.SocketErrorCode == SocketError.ConnectionRefused && attempt < 50) { Thread.Sleep(100); }
            }
            var hs = Encoding.ASCII.GetBytes("JDWP-Handshake");
            var got = ReadExact(s, hs.Length);
            if (got == null || Encoding.ASCII.GetString(got) != "JDWP-Handshake") { s.Close(); throw new IOException("JDWP handshake failed"); }
            s.Send(hs);
            var d = new JdwpDebuggee(s);
            new Thread(d.CommandLoop) { IsBackground = true, Name = "JDWP commands" }.Start();
            return d;
        }

        /// <summary>Connects to the adapter and runs the unit under the debugger; the task ends with the run.</summary>
        public static Task<PlsqlResult> Start(string host, int port, string source, IDictionary<string, object> args, IPlsqlSqlHost sqlHost, string schema = null)
        {
            var unit = PlsqlUnit.Parse(source, schema);
            var d = Connect(host, port);
            return Task.Factory.StartNew(() => { using (d) return d.Run(unit, args, sqlHost); }, TaskCreationOptions.LongRunning);
        }

        /// <summary>Runs one unit, reporting it to the adapter (VM_START first, VM_DEATH at the end).</summary>
        public PlsqlResult Run(PlsqlUnit unit, IDictionary<string, object> args, IPlsqlSqlHost sqlHost)
        {
            _schema = unit.Schema ??= "HR";
            if (_ready.Wait(TimeSpan.FromSeconds(60)))
            {
                lock (_gate) _suspend++;
                SendEvents(2, new List<(byte, int, Action<Writer>)> { (EvVmStart, 0, w => w.Id(ThreadId)) });
                WaitWhileSuspended();
            }
            var result = new PlsqlRunner(sqlHost, this).Run(unit, args);
            var evs = new List<(byte, int, Action<Writer>)>();
            lock (_gate) foreach (var r in Matching(EvThreadDeath, null, null)) evs.Add((EvThreadDeath, r.Id, w => w.Id(ThreadId)));
            evs.Add((EvVmDeath, 0, null));
            SendEvents(0, evs);
            return result;
        }

        public void Dispose()
        {
            lock (_gate) { _detached = true; Monitor.PulseAll(_gate); }
            try { _socket.Shutdown(SocketShutdown.Both); } catch (Exception) { }
            _socket.Close();
        }
        #endregion

        #region IPlsqlDebugHook (the running thread)
        void IPlsqlDebugHook.Enter(PlsqlFrame frame)
        {
            lock (_gate)
            {
                var top = _stack.LastOrDefault();
                if (top != null && top.Frame == frame) { top.EntryPending = true; return; }
            }
            var outer = frame.Unit;
            while (outer.Package != null) outer = outer.Package;
            var cls = LoadUnit(outer);
            lock (_gate) _stack.Add(new FrameInfo { Id = _nextId++, MethodId = cls.Methods.First(m => m.Code == frame.Unit).Id, Frame = frame, Class = cls, EntryPending = true });
        }

        void IPlsqlDebugHook.Statement(PlsqlFrame frame)
        {
            var evs = new List<(byte, int, Action<Writer>)>();
            byte policy = 0;
            lock (_gate)
            {
                var fi = _stack.Last();
                var loc = new Loc { Class = fi.Class.Id, Method = fi.MethodId, Index = frame.Line };
                string cls = ClassName(fi.Class.Signature);
                if (fi.EntryPending)
                {
                    fi.EntryPending = false;
                    // a subprogram of a package (or declared in a unit) also matches by CLASS.SUBPROGRAM
                    foreach (var r in Matching(EvMethodEntry, cls, loc, method: frame.Unit.Package != null ? frame.Unit.Name : null)) { evs.Add((EvMethodEntry, r.Id, w => w.Id(ThreadId).Location(loc))); policy = Math.Max(policy, r.Policy); }
                }
                foreach (var r in Matching(EvSingleStep, cls, loc).Where(r => StepDone(r, fi)))
                { evs.Add((EvSingleStep, r.Id, w => w.Id(ThreadId).Location(loc))); policy = Math.Max(policy, r.Policy); }
                foreach (var r in Matching(EvBreakpoint, cls, loc))
                { evs.Add((EvBreakpoint, r.Id, w => w.Id(ThreadId).Location(loc))); policy = Math.Max(policy, r.Policy); }
                if (evs.Count > 0 && policy != 0) _suspend++;
            }
            if (evs.Count > 0) SendEvents(policy, evs);
            WaitWhileSuspended();
            // VirtualMachine.Exit: the statement stopped at does not run
            lock (_gate) if (_exitRequested) throw new PlsqlException(1013, "user requested cancel of current operation");
        }

        void IPlsqlDebugHook.Error(PlsqlFrame frame, PlsqlException error)
        {
            var evs = new List<(byte, int, Action<Writer>)>();
            byte policy = 0;
            lock (_gate)
            {
                var fi = _stack.Last();
                var loc = new Loc { Class = fi.Class.Id, Method = fi.MethodId, Index = frame.Line };
                var exType = TypeFor($"L$Oracle/Exception/ORA-{error.Code:D5};");
                long exId = ObjectId(error);
                var handler = error.Caught ? _stack.LastOrDefault(s => s.Frame == error.CatchFrame) : null;
                var catchLoc = handler == null ? new Loc() : new Loc { Class = handler.Class.Id, Method = handler.MethodId, Index = error.CatchLine };
                foreach (var r in Matching(EvException, ClassName(fi.Class.Signature), loc, exType, error.Caught))
                {
                    evs.Add((EvException, r.Id, w => w.Id(ThreadId).Location(loc).B(TagObject).Id(exId).Location(catchLoc)));
                    policy = Math.Max(policy, r.Policy);
                }
                if (evs.Count > 0 && policy != 0) _suspend++;
            }
            if (evs.Count > 0) SendEvents(policy, evs);
            WaitWhileSuspended();
        }

        void IPlsqlDebugHook.Exit(PlsqlFrame frame)
        {
            lock (_gate) _stack.RemoveAll(f => f.Frame == frame);
        }

        void WaitWhileSuspended()
        {
            lock (_gate) while (_suspend > 0 && !_detached) Monitor.Wait(_gate);
        }

        /// <summary>Makes the unit's class known (ClassesBySignature) and reports CLASS_PREPARE if asked.</summary>
        RefType LoadUnit(PlsqlUnit unit)
        {
            var evs = new List<(byte, int, Action<Writer>)>();
            byte policy = 0;
            RefType cls;
            lock (_gate)
            {
                string sig = $"L$Oracle/{unit.Kind}/{unit.Schema ?? _schema}/{unit.Name};";
                cls = _types.Values.FirstOrDefault(t => t.Unit == unit);
                if (cls != null) return cls;
                var code = new List<PlsqlUnit>();
                void Add(PlsqlUnit u) { if (u.Kind != "PackageBody") code.Add(u); u.Subprograms.ForEach(Add); }
                Add(unit);
                cls = new RefType { Id = _nextId++, Signature = sig, Unit = unit, Methods = code.Select(c => (_nextId++, c)).ToList() };
                _types[cls.Id] = cls;
                foreach (var rt in code.Append(unit).SelectMany(c => c.Types.Values).Distinct()) TypeFor(RecordSignature(unit, rt), rt);
                foreach (var r in Matching(EvClassPrepare, ClassName(sig), null, cls))
                {
                    evs.Add((EvClassPrepare, r.Id, w => w.Id(ThreadId).B(TagClass).Id(cls.Id).S(sig).I(StatusPrepared)));
                    policy = Math.Max(policy, r.Policy);
                }
                if (evs.Count > 0 && policy != 0) _suspend++;
            }
            if (evs.Count > 0) SendEvents(policy, evs);
            WaitWhileSuspended();
            return cls;
        }
        #endregion

        #region Event requests
        static string ClassName(string sig) => sig.StartsWith("L") && sig.EndsWith(";") ? sig[1..^1].Replace('/', '.') : sig.Replace('/', '.');

        static bool Like(string name, string pattern)
        {
            pattern = ClassName(pattern);
            if (pattern.StartsWith("*")) return name.EndsWith(pattern[1..], StringComparison.OrdinalIgnoreCase);
            if (pattern.EndsWith("*")) return name.StartsWith(pattern[..^1], StringComparison.OrdinalIgnoreCase);
            return name.Equals(pattern, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>Requests of a kind whose modifiers let the event through (Count modifiers are consumed).</summary>
        List<Request> Matching(byte kind, string cls, Loc loc, RefType type = null, bool caught = false, string method = null)
        {
            var res = new List<Request>();
            foreach (var r in _requests.Where(r => r.Kind == kind).ToList())
            {
                bool ok = true;
                foreach (var (mk, v) in r.Mods)
                {
                    ok &= mk switch
                    {
                        ModThreadOnly => (long)v == ThreadId,
                        ModClassOnly => type != null ? (long)v == type.Id : loc != null && (long)v == loc.Class,
                        ModClassMatch => cls != null && (Like(cls, (string)v) || (method != null && Like(cls + "." + method, (string)v))),
                        ModClassExclude => cls == null || !Like(cls, (string)v),
                        ModLocationOnly => loc != null && v is Loc l && l.Class == loc.Class && l.Method == loc.Method && l.Index == loc.Index,
                        ModExceptionOnly => v is (long ex, bool c, bool u) && (ex == 0 || (type != null && ex == type.Id)) && (caught ? c : u),
                        _ => true,
                    };
                }
                if (!ok) continue;
                int ci = r.Mods.FindIndex(m => m.Kind == ModCount);
                if (ci >= 0)
                {
                    int n = (int)r.Mods[ci].Value - 1;
                    r.Mods[ci] = (ModCount, n);
                    if (n > 0) continue;
                    _requests.Remove(r);
                }
                res.Add(r);
            }
            return res;
        }

        /// <summary>Whether a step request set while stopped elsewhere is done at this statement.</summary>
        bool StepDone(Request r, FrameInfo fi)
        {
            int depth = _stack.Count;
            return r.StepDepth switch { 0 => true, 1 => depth <= r.StartDepth, _ => depth < r.StartDepth };
        }
        #endregion

        #region Types and objects
        static readonly Dictionary<string, (string Name, char Tag)[]> s_builtinFields = new()
        {
            ["NUMBER"] = new[] { ("_precision", 'I'), ("_scale", 'I') },
            ["FLOAT"] = new[] { ("_binaryPrecision", 'I') },
            ["PLS_INTEGER"] = new[] { ("_minValue", 'I'), ("_maxValue", 'I') },
            ["VARCHAR2"] = new[] { ("_maxLength", 'I') },
            ["CHAR"] = new[] { ("_length", 'I') },
            ["CLOB"] = new[] { ("_isOpen", 'Z'), ("_isTemp", 'Z'), ("_length", 'I'), ("_chunkSize", 'I'), ("_exists", 'Z') },
            ["TIMESTAMP"] = new[] { ("_secondsPrecision", 'I') },
            ["DATE"] = new (string, char)[0], ["BOOLEAN"] = new (string, char)[0], ["BINARY_DOUBLE"] = new (string, char)[0],
        };

        static string BuiltinSignature(PlsqlType t) => $"L$Oracle/Builtin/{t.Name};";
        string RecordSignature(PlsqlUnit u, PlsqlType rt)
        {
            while (u.Package != null) u = u.Package;
            return $"L$Oracle/Type/{u.Schema ?? _schema}/{u.Name}.{rt.Name};";
        }
        string SignatureOf(PlsqlVariable v, PlsqlUnit u) => v.Type.IsComposite ? RecordSignature(u, v.Type) : BuiltinSignature(v.Type);

        /// <summary>The type of a signature: units loaded so far, record types, builtins, exceptions, strings.</summary>
        RefType TypeFor(string sig, PlsqlType record = null)
        {
            var t = _types.Values.FirstOrDefault(x => x.Signature.Equals(sig, StringComparison.OrdinalIgnoreCase));
            if (t != null) return t;
            if (record == null && sig.StartsWith("L$Oracle/Builtin/", StringComparison.OrdinalIgnoreCase))
            {
                string name = sig[17..^1].ToUpperInvariant();
                if (!s_builtinFields.TryGetValue(name, out var extra)) return null;
                t = new RefType { Signature = sig, Builtin = new PlsqlType { Name = name } };
                Add(t, ("_value", 's'), ("_canBeNull", 'Z'));
                Add(t, extra);
            }
            else if (record != null)
            {
                t = new RefType { Signature = sig, Record = record };
                t.Fields.Add(new Field { Id = _nextId++, Name = "_type", Signature = "Ljava/lang/String;", Static = true });
                if (record.IsCollection) t.Fields.Add(new Field { Id = _nextId++, Name = "_values", Signature = "[" + BuiltinSignature(record.ElementType) });
                else foreach (var (n, ft) in record.Fields) t.Fields.Add(new Field { Id = _nextId++, Name = n, Signature = BuiltinSignature(ft) });
            }
            else if (sig.StartsWith("[L$Oracle/Builtin/") && TypeFor(sig[1..]) != null) t = new RefType { Signature = sig, Tag = 3 };
            else if (sig.StartsWith("L$Oracle/Exception/") || sig == "Ljava/lang/String;")
            {
                t = new RefType { Signature = sig };
                if (sig != "Ljava/lang/String;") Add(t, ("_code", 'I'), ("_message", 's'));
            }
            else return null;
            t.Id = _nextId++;
            _types[t.Id] = t;
            return t;
        }

        void Add(RefType t, params (string Name, char Tag)[] fields)
        {
            foreach (var (n, tag) in fields)
                t.Fields.Add(new Field { Id = _nextId++, Name = n, Signature = tag == 's' ? "Ljava/lang/String;" : tag.ToString() });
        }

        long ObjectId(object o)
        {
            if (o == null) return 0;
            if (o is string) { long sid = _nextId++; _objects[sid] = o; return sid; }
            if (_objectIds.TryGetValue(o, out long id)) return id;
            id = _nextId++;
            _objects[id] = o; _objectIds[o] = id;
            return id;
        }

        RefType TypeOfObject(object o)
        {
            switch (o)
            {
                case string: return TypeFor("Ljava/lang/String;");
                case PlsqlException e: return TypeFor($"L$Oracle/Exception/ORA-{e.Code:D5};");
                case PlsqlVariable v when v.Type.IsComposite:
                    return _types.Values.FirstOrDefault(t => t.Record == v.Type);
                case ElementsView ev: return TypeFor("[" + BuiltinSignature(ev.Collection.Type.ElementType));
                case PlsqlVariable v: return TypeFor(BuiltinSignature(v.Type));
            }
            return null;
        }

        /// <summary>Writes the tagged value of one field of an object (or a static field).</summary>
        void WriteField(Writer w, RefType t, Field f, object o)
        {
            var v = o as PlsqlVariable;
            switch (f.Name)
            {
                case "_type": w.B(TagString).Id(ObjectId(t.Record?.Kind ?? "record")); return;
                case "_values":
                    if (v?.Elements == null) { w.B((byte)'[').Id(0); return; }
                    if (!_views.TryGetValue(v, out var view)) _views[v] = view = new ElementsView { Collection = v };
                    w.B((byte)'[').Id(ObjectId(view));
                    return;
                case "_value": w.B(TagString).Id(ObjectId(v?.Text)); return;
                case "_message": w.B(TagString).Id(ObjectId((o as PlsqlException)?.Message)); return;
                case "_code": w.B(TagInt).I((o as PlsqlException)?.Code ?? 0); return;
                case "_canBeNull": w.B(TagBool).B((byte)(v?.Decl?.IsConstant == true ? 0 : 1)); return;
                case "_isOpen": w.B(TagBool).B(0); return;
                case "_isTemp": case "_exists": w.B(TagBool).B(1); return;
            }
            if (f.Signature == "I")
            {
                var ty = v?.Type;
                int n = f.Name switch
                {
                    "_precision" => ty?.Precision ?? 0,
                    "_scale" => Math.Max(ty?.Scale ?? 0, 0),
                    "_maxLength" or "_length" => t.Builtin?.Name == "CLOB" ? v?.Text?.Length ?? 0 : ty?.MaxLength ?? 0,
                    "_minValue" => int.MinValue + 1,
                    "_maxValue" => int.MaxValue,
                    "_chunkSize" => 8132,
                    "_binaryPrecision" => 126,
                    _ => 0,
                };
                w.B(TagInt).I(n);
                return;
            }
            // a record member: the member variable object
            w.B(TagObject).Id(ObjectId(v?.Field(f.Name)));
        }
        #endregion

        #region Wire
        sealed class Writer
        {
            readonly MemoryStream _m = new();
            public Writer B(byte b) { _m.WriteByte(b); return this; }
            public Writer I(int v) { for (int s = 24; s >= 0; s -= 8) _m.WriteByte((byte)(v >> s)); return this; }
            public Writer L(long v) { for (int s = 56; s >= 0; s -= 8) _m.WriteByte((byte)(v >> s)); return this; }
            public Writer Id(long v) => L(v);
            public Writer S(string s) { var b = Encoding.UTF8.GetBytes(s ?? ""); I(b.Length); _m.Write(b, 0, b.Length); return this; }
            public Writer Location(Loc l) => B(TagClass).Id(l.Class).Id(l.Method).L(l.Index);
            public byte[] ToArray() => _m.ToArray();
        }

        sealed class Reader
        {
            readonly byte[] _d; int _p;
            public Reader(byte[] d) { _d = d; }
            public int Left => _d.Length - _p;
            public byte B() => _d[_p++];
            public int I() { int v = 0; for (int k = 0; k < 4; k++) v = (v << 8) | _d[_p++]; return v; }
            public long L() { long v = 0; for (int k = 0; k < 8; k++) v = (v << 8) | _d[_p++]; return v; }
            public long Id() => L();
            public string S() { int n = I(); var s = Encoding.UTF8.GetString(_d, _p, n); _p += n; return s; }
            public Loc Location() { B(); return new Loc { Class = Id(), Method = Id(), Index = L() }; }
        }

        static byte[] ReadExact(Socket s, int n)
        {
            var buf = new byte[n];
            for (int got = 0; got < n;)
            {
                int r = s.Receive(buf, got, n - got, SocketFlags.None);
                if (r <= 0) return null;
                got += r;
            }
            return buf;
        }

        void Send(int id, byte flags, byte b1, byte b2, byte[] data)
        {
            var w = new Writer().I(11 + data.Length).I(id).B(flags).B(b1).B(b2).ToArray();
            lock (_sendLock)
            {
                if (_detached) return;
                try { _socket.Send(w.Concat(data).ToArray()); } catch (Exception) { Detach(); }
            }
        }

        void SendEvents(byte policy, List<(byte Kind, int Req, Action<Writer> Body)> evs)
        {
            var w = new Writer().B(policy).I(evs.Count);
            foreach (var (k, req, body) in evs) { w.B(k).I(req); body?.Invoke(w); }
            Send(Interlocked.Increment(ref _nextPacket), 0, 64, 100, w.ToArray());
        }

        void Detach()
        {
            lock (_gate) { _detached = true; _requests.Clear(); _suspend = 0; Monitor.PulseAll(_gate); }
        }

        void CommandLoop()
        {
            try
            {
                while (true)
                {
                    var head = ReadExact(_socket, 11);
                    if (head == null) break;
                    var hr = new Reader(head);
                    int len = hr.I(), id = hr.I();
                    hr.B();
                    byte set = hr.B(), cmd = hr.B();
                    var data = len > 11 ? ReadExact(_socket, len - 11) : new byte[0];
                    if (data == null) break;
                    var w = new Writer();
                    short err;
                    try { lock (_gate) err = Handle(set, cmd, new Reader(data), w); }
                    catch (IndexOutOfRangeException) { err = ErrNotImplemented; }
                    catch (PlsqlException) { err = ErrTypeMismatch; }
                    var reply = err == 0 ? w.ToArray() : new byte[0];
                    var e = new Writer().I(11 + reply.Length).I(id).B(0x80).B((byte)(err >> 8)).B((byte)err).ToArray();
                    lock (_sendLock) _socket.Send(e.Concat(reply).ToArray());
                    if (set == 1 && (cmd == 12 || cmd == 17)) _ready.Set();
                }
            }
            catch (Exception) { }
            Detach();
            _ready.Set();
        }
        #endregion

        #region Commands
        short Handle(byte set, byte cmd, Reader r, Writer w)
        {
            switch (set * 256 + cmd)
            {
                // VirtualMachine
                case 0x101: w.S("Oracle Database PL/SQL debugger (stand-in)").I(1).I(8).S("19.0.0.0.0").S("Oracle"); return 0;
                case 0x102:
                    {
                        string sig = r.S();
                        var t = TypeFor(sig);
                        if (t == null) { w.I(0); return 0; }
                        w.I(1).B(t.Tag).Id(t.Id).I(StatusPrepared);
                        return 0;
                    }
                case 0x103:
                    {
                        var loaded = _types.Values.Where(t => t.Unit != null).ToList();
                        w.I(loaded.Count);
                        foreach (var t in loaded) w.B(TagClass).Id(t.Id).S(t.Signature).I(StatusPrepared);
                        return 0;
                    }
                case 0x104: w.I(1).Id(ThreadId); return 0;
                case 0x105: w.I(1).Id(ThreadGroupId); return 0;
                case 0x106: _requests.Clear(); _suspend = 0; _detached = true; Monitor.PulseAll(_gate); return 0;
                case 0x107: w.I(IdSize).I(IdSize).I(IdSize).I(IdSize).I(IdSize); return 0;
                case 0x108: _suspend++; return 0;
                case 0x109: if (_suspend > 0) _suspend--; Monitor.PulseAll(_gate); return 0;
                // The exit code is read and then dropped. Instead of ending with that code, the
                // run is cancelled by the ORA-01013 that the next statement hook raises. In JDWP,
                // VirtualMachine.Exit ends the target with the given code.
                case 0x10A: r.I(); _exitRequested = _detached = true; _suspend = 0; Monitor.PulseAll(_gate); return 0;
                case 0x10B: w.Id(ObjectId(r.S())); return 0;
                case 0x10C: for (int i = 0; i < 7; i++) w.B(0); return 0;
                // HoldEvents and ReleaseEvents are accepted and do nothing in this stub, so events
                // are still sent while held. In JDWP, HoldEvents keeps events back until
                // ReleaseEvents.
                case 0x10F: case 0x110: return 0;
                case 0x111:
                    for (int i = 0; i < 32; i++) w.B((byte)(i == 10 || i == 13 ? 1 : 0));   // canPopFrames, canRequestVMDeathEvent
                    return 0;

                // ReferenceType
                case 0x201: { var t = Type(r); if (t == null) return ErrInvalidClass; w.S(t.Signature); return 0; }
                case 0x203: { var t = Type(r); if (t == null) return ErrInvalidClass; w.I(1); return 0; }
                case 0x204:
                    {
                        var t = Type(r); if (t == null) return ErrInvalidClass;
                        w.I(t.Fields.Count);
                        foreach (var f in t.Fields) w.Id(f.Id).S(f.Name).S(f.Signature).I(f.Static ? 9 : 1);
                        return 0;
                    }
                case 0x205:
                    {
                        var t = Type(r); if (t == null) return ErrInvalidClass;
                        if (t.Unit == null) { w.I(0); return 0; }
                        w.I(t.Methods.Count);
                        foreach (var (mid, code) in t.Methods) w.Id(mid).S(code.Name).S("()V").I(9);
                        return 0;
                    }
                case 0x206:
                    {
                        var t = Type(r); if (t == null) return ErrInvalidClass;
                        int n = r.I();
                        var fs = Enumerable.Range(0, n).Select(_ => r.Id()).Select(fid => t.Fields.FirstOrDefault(f => f.Id == fid)).ToList();
                        if (fs.Any(f => f == null)) return ErrInvalidField;
                        w.I(n);
                        foreach (var f in fs) WriteField(w, t, f, null);
                        return 0;
                    }
                case 0x207: { var t = Type(r); if (t == null) return ErrInvalidClass; if (t.Unit == null) return ErrAbsentInformation; w.S(t.Unit.Name); return 0; }
                case 0x208: { var t = Type(r); if (t == null) return ErrInvalidClass; w.I(0); return 0; }
                case 0x209: { var t = Type(r); if (t == null) return ErrInvalidClass; w.I(StatusPrepared); return 0; }
                case 0x20A: w.I(0); return 0;
                case 0x20C: return ErrAbsentInformation;
                case 0x301: w.Id(0); return 0;

                // Method
                case 0x601:
                    {
                        var code = Method(Type(r), r.Id());
                        if (code == null) return ErrInvalidMethod;
                        var lines = new SortedSet<int>();
                        Lines(code.Body.Body, lines);
                        w.L(code.FirstLine).L(code.LastLine).I(lines.Count);
                        foreach (int l in lines) w.L(l).I(l);
                        return 0;
                    }
                case 0x602: case 0x605:
                    {
                        var code = Method(Type(r), r.Id());
                        if (code == null) return ErrInvalidMethod;
                        var vars = PlsqlRunner.CreateFrame(code).Variables;
                        w.I(code.Params.Count).I(vars.Count);
                        foreach (var v in vars)
                        {
                            w.L(0).S(v.Name).S(SignatureOf(v, code));
                            if (cmd == 5) w.S("");
                            w.I(code.LastLine + 1).I(v.Slot);
                        }
                        return 0;
                    }

                // ObjectReference
                case 0x901:
                    {
                        if (!_objects.TryGetValue(r.Id(), out var o)) return ErrInvalidObject;
                        var t = TypeOfObject(o); if (t == null) return ErrInvalidObject;
                        w.B(t.Tag).Id(t.Id);
                        return 0;
                    }
                case 0x902:
                    {
                        if (!_objects.TryGetValue(r.Id(), out var o)) return ErrInvalidObject;
                        var t = TypeOfObject(o);
                        int n = r.I();
                        var fs = Enumerable.Range(0, n).Select(_ => r.Id()).Select(fid => t?.Fields.FirstOrDefault(f => f.Id == fid)).ToList();
                        if (fs.Any(f => f == null)) return ErrInvalidField;
                        w.I(n);
                        foreach (var f in fs) WriteField(w, t, f, o);
                        return 0;
                    }
                case 0x903:
                    {
                        if (!_objects.TryGetValue(r.Id(), out var o) || o is not PlsqlVariable v) return ErrInvalidObject;
                        var t = TypeOfObject(o);
                        int n = r.I();
                        for (int i = 0; i < n; i++)
                        {
                            long fid = r.Id(), val = r.Id();
                            var f = t.Fields.FirstOrDefault(x => x.Id == fid);
                            if (f == null) return ErrInvalidField;
                            var target = f.Name == "_value" ? v : v.Field(f.Name);
                            if (target == null || target.Type.IsComposite) return ErrInvalidField;
                            if (!SetFrom(target, val)) return ErrTypeMismatch;
                        }
                        return 0;
                    }
                case 0x907: case 0x908: return 0;
                case 0x909: w.B(0); return 0;

                // StringReference
                case 0xA01: { if (!_objects.TryGetValue(r.Id(), out var o) || o is not string s) return ErrInvalidObject; w.S(s); return 0; }

                // ThreadReference / ThreadGroupReference
                case 0xB01: if (r.Id() != ThreadId) return ErrInvalidThread; w.S("Thread1"); return 0;
                // This stub never reads or checks the thread ID here, so an unknown ID still
                // raises the suspend count. In JDWP, ThreadReference.Suspend answers
                // INVALID_THREAD for an unknown thread, as 0xB01 and 0xB04 do below.
                case 0xB02: _suspend++; return 0;
                case 0xB03: if (_suspend > 0) _suspend--; Monitor.PulseAll(_gate); return 0;
                case 0xB04: if (r.Id() != ThreadId) return ErrInvalidThread; w.I(1).I(_suspend > 0 ? 1 : 0); return 0;
                case 0xB05: w.Id(ThreadGroupId); return 0;
                case 0xB06:
                    {
                        if (r.Id() != ThreadId) return ErrInvalidThread;
                        int start = r.I(), len = r.I();
                        var frames = Enumerable.Reverse(_stack).Skip(start).ToList();
                        if (len >= 0) frames = frames.Take(len).ToList();
                        w.I(frames.Count);
                        foreach (var f in frames) w.Id(f.Id).Location(new Loc { Class = f.Class.Id, Method = f.MethodId, Index = f.Frame.Line });
                        return 0;
                    }
                case 0xB07: w.I(_stack.Count); return 0;
                case 0xB0C: w.I(_suspend); return 0;
                case 0xC01: w.S("main"); return 0;
                case 0xC02: w.Id(0); return 0;
                case 0xD01: case 0xD02:
                    {
                        if (!_objects.TryGetValue(r.Id(), out var o) || o is not ElementsView ev) return ErrInvalidObject;
                        var els = ev.Collection.Elements ?? new List<PlsqlVariable>();
                        if (cmd == 1) { w.I(els.Count); return 0; }
                        int first = r.I(), len = r.I();
                        if (first < 0 || len < 0 || first + len > els.Count) return ErrInvalidLength;
                        w.B(TagObject).I(len);     // elements: values of the element type, as record fields are
                        foreach (var e in els.Skip(first).Take(len)) w.B(TagObject).Id(ObjectId(e));
                        return 0;
                    }

                // EventRequest
                case 0xF01: return SetRequest(r, w);
                case 0xF02:
                    {
                        byte kind = r.B(); int rid = r.I();
                        _requests.RemoveAll(q => q.Id == rid && q.Kind == kind);
                        return 0;
                    }
                case 0xF03: _requests.RemoveAll(q => q.Kind == EvBreakpoint); return 0;

                // StackFrame
                case 0x1001: case 0x1002:
                    {
                        if (r.Id() != ThreadId) return ErrInvalidThread;
                        var fi = Frame(r.Id()); if (fi == null) return ErrInvalidFrame;
                        int n = r.I();
                        if (cmd == 1) w.I(n);
                        for (int i = 0; i < n; i++)
                        {
                            int slot = r.I();
                            var v = fi.Frame.Variables.FirstOrDefault(x => x.Slot == slot);
                            if (v == null) return ErrInvalidSlot;
                            if (cmd == 1) { r.B(); w.B(TagObject).Id(ObjectId(v)); continue; }
                            byte tag = r.B(); long val = r.Id();
                            if (v.Type.IsComposite || !(tag == TagString || tag == TagObject) || !SetFrom(v, val)) return ErrTypeMismatch;
                        }
                        return 0;
                    }
                case 0x1003: w.B(TagObject).Id(0); return 0;
                case 0x1004:
                    {
                        if (r.Id() != ThreadId) return ErrInvalidThread;
                        var fi = Frame(r.Id()); if (fi == null) return ErrInvalidFrame;
                        fi.Frame.RestartRequested = true;
                        _stack.RemoveRange(_stack.IndexOf(fi) + 1, _stack.Count - _stack.IndexOf(fi) - 1);   // the frames it called are popped too
                        fi.Frame.Line = fi.Frame.Unit.Body.Body.FirstOrDefault()?.Line ?? fi.Frame.Line;
                        return 0;
                    }

                // PL/SQL extension set, program info (27): the source of a unit (refTypeID, flag) -> (tag, refTypeID, signature, source)
                case 0x801B:
                    {
                        var t = Type(r); if (t?.Unit == null) return ErrInvalidClass;
                        w.B(TagClass).Id(t.Id).S(t.Signature).S(t.Unit.Source);
                        return 0;
                    }
            }
            return ErrNotImplemented;
        }

        RefType Type(Reader r) => _types.TryGetValue(r.Id(), out var t) ? t : null;

        static PlsqlUnit Method(RefType t, long id) => t?.Methods?.FirstOrDefault(m => m.Id == id).Code;

        FrameInfo Frame(long id) => _stack.FirstOrDefault(f => f.Id == id);

        static void Lines(List<Stmt> list, SortedSet<int> lines)
        {
            foreach (var s in list)
            {
                lines.Add(s.Line);
                switch (s)
                {
                    case IfStmt i: foreach (var b in i.Branches) Lines(b.Body, lines); if (i.Else != null) Lines(i.Else, lines); break;
                    case LoopStmt l: Lines(l.Body, lines); break;
                    case BlockStmt b: Lines(b.Body, lines); if (b.Handlers != null) foreach (var h in b.Handlers) Lines(h.Body, lines); break;
                }
            }
        }

        /// <summary>Sets a variable from a string object (0 = NULL) or from another value object.</summary>
        bool SetFrom(PlsqlVariable target, long valueId)
        {
            object o = null;
            if (valueId != 0 && !_objects.TryGetValue(valueId, out o)) return false;
            try
            {
                if (o is PlsqlVariable src) target.Assign(src.Value);
                else target.AssignText(o as string);
                return true;
            }
            catch (PlsqlException) { return false; }
        }

        short SetRequest(Reader r, Writer w)
        {
            var q = new Request { Kind = r.B(), Policy = r.B() };
            int n = r.I();
            for (int i = 0; i < n; i++)
            {
                byte mk = r.B();
                object v = mk switch
                {
                    ModCount => r.I(),
                    ModThreadOnly or ModClassOnly or ModInstanceOnly => r.Id(),
                    ModClassMatch or ModClassExclude => r.S(),
                    ModLocationOnly => r.Location(),
                    ModExceptionOnly => ExceptionMod(r),
                    ModFieldOnly => (r.Id(), r.Id()),
                    ModStep => StepMod(r, q),
                    _ => null,
                };
                q.Mods.Add((mk, v));
            }
            if (q.Kind == EvSingleStep && q.StepDepth < 0) return ErrNotImplemented;
            q.Id = _nextRequest++;
            _requests.Add(q);
            w.I(q.Id);
            return 0;
        }

        static object ExceptionMod(Reader r) => (r.Id(), r.B() != 0, r.B() != 0);

        object StepMod(Reader r, Request q)
        {
            long thread = r.Id(); r.I();
            q.StepDepth = r.I();
            q.StartDepth = _stack.Count;
            var top = _stack.LastOrDefault();
            q.StartFrame = top?.Frame; q.StartLine = top?.Frame.Line ?? 0;
            return thread;
        }
        #endregion
    }
}
