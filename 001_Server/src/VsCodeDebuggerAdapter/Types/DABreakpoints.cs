/*
 * Maps the client's line, function and exception breakpoints onto JDWP event requests, and keeps a
 * lookup from request ids back to the breakpoints that own them. BPManager receives each set call
 * from the client. It disables and drops that kind's previous breakpoints, builds new ones and
 * calls Enable on each. Enable returns false while no virtual machine is connected, so those
 * breakpoints stay pending until EnableAll retries them after connection and reports the newly
 * verified ones with "changed" events. Register adds a request id to BPManager's active map, where
 * GetActiveBreakpoint finds the breakpoint whose Hit sends the stopped event; Disable removes that
 * entry.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using QuaveVel.Common;
using QuaveVel.VsCodeDebuggerAdapter.Server;
using VelreNia.JDWP;
using DAE = QuaveVel.DebugAdapterProtocol.Events;
using DAT = QuaveVel.DebugAdapterProtocol.Types;

namespace QuaveVel.VsCodeDebuggerAdapter.Types
{
    /// <summary>
    /// A breakpoint of the client, backed by a JDWP event request once the database is connected
    /// </summary>
    internal abstract class DABreakpointBase
    {
        /// <summary>
        /// Shared session context: supplies the database session, the BPManager, the protocol
        /// session and the client's line numbering.
        /// </summary>
        protected readonly DebugSessionContext Ctx;

        /// <summary>
        /// Non-null only between a successful Register and the next Disable; the Enable overrides
        /// use it to make a repeated call return true without creating a second request.
        /// </summary>
        internal JDWPEventRequest Request { get; private set; }

        internal DAT.Breakpoint Breakpoint { get; set; }

        protected DABreakpointBase(DebugSessionContext ctx)
        {
            Ctx = ctx;
        }

        /// <summary>
        /// Null while there is no database session or it has no virtual machine; every Enable
        /// override then returns false and leaves the breakpoint pending.
        /// </summary>
        protected JDWPVirtualMachine VM
        {
            get { return Ctx.DBSession?.VirtualMachine; }
        }

        /// <summary>
        /// The 'reason' of the stopped event sent when the breakpoint is hit
        /// </summary>
        protected abstract string StopReason { get; }

        /// <summary>
        /// Sets the breakpoint in the database; false while it cannot be set (not connected, unit not loaded, no code)
        /// </summary>
        internal abstract bool Enable();

        /// <summary>
        /// Clears Request before anything else so a later Enable builds a fresh request, and
        /// unregisters the id so an event carrying it no longer finds this breakpoint. With no
        /// virtual machine there is nothing left in the database, so that counts as success, as
        /// does a breakpoint that never had a request.
        /// </summary>
        internal virtual bool Disable()
        {
            JDWPEventRequest request = Request;
            Request = null;
            if (request != null)
            {
                Ctx.BPManager.Unregister(request.RequestID);
                return VM == null || request.Disable();
            }
            return true;
        }

        internal virtual void Hit()
        {
            // a step this stop interrupts is over: its request would stop again later
            if (VM != null)
            {
                VM.EventRequestManager.GetRequests(JDWPEventKind.SINGLE_STEP).ForEach(step => step.Disable());
            }
            // The text comes from HitText, which only the exception breakpoint overrides; threadId
            // is null when no virtual machine is connected.
            Ctx.Session.SendEvent(new DAE.StoppedEvent(new DAE.StoppedEventBody()
            {
                reason = StopReason,
                description = "Paused on " + StopReason,
                text = HitText(),
                threadId = VM?.ID,
                allThreadsStopped = true
            }));
        }

        protected virtual string HitText()
        {
            return null;
        }

        /// <summary>
        /// A request the database refuses is neither kept nor registered, so Request stays null and
        /// a later Enable can try again.
        /// </summary>
        protected bool Register(JDWPEventRequest request)
        {
            if (request.Enable())
            {
                Request = request;
                Ctx.BPManager.Register(request.RequestID, this);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Only a signature of the "L...;" form is converted by
        /// Utilities.ConvertToInputSignatureFormat; anything else is returned unchanged.
        /// </summary>
        protected static string ToClassPattern(string signature)
        {
            return signature.StartsWith("L") && signature.EndsWith(";") ? Utilities.ConvertToInputSignatureFormat(signature) : signature;
        }
    }

    /// <summary>
    /// Stops on entry to a PL/SQL unit (METHOD_ENTRY); the entry breakpoint of stopOnEntry is one shot
    /// </summary>
    internal class DAFunctionBreakpoint : DABreakpointBase
    {
        private readonly DAT.FunctionBreakpoint _functionBreakpoint;
        /// <summary>
        /// True for the stopOnEntry breakpoint: selects the "entry" reason and makes Hit disable
        /// it.
        /// </summary>
        private readonly bool _isEntry;

        internal DAFunctionBreakpoint(DAT.FunctionBreakpoint functionBreakpoint, DebugSessionContext ctx, bool isEntry) : base(ctx)
        {
            _functionBreakpoint = functionBreakpoint;
            _isEntry = isEntry;
        }

        protected override string StopReason
        {
            get { return _isEntry ? "entry" : "function breakpoint"; }
        }

        internal override bool Enable()
        {
            // Already enabled gives true with no new request; no virtual machine gives false.
            if (VM == null || Request != null)
            {
                return Request != null;
            }
            JDWPMethodEntryRequest request = VM.EventRequestManager.CreateMethodEntryRequest();
            string signature = Utilities.GetPLSQLSignatureFromSourceName(_functionBreakpoint.name);
            // When no unit name can be read from the name, the request matches the classes of
            // OracleFilter except those of BlockFilter.
            if (string.IsNullOrWhiteSpace(signature))
            {
                request.AddClassFilter(JDWPConstStrings.OracleFilter);
                request.AddClassExclusionFilter(JDWPConstStrings.BlockFilter);
            }
            else if (signature.StartsWith("L$"))
            {
                // A full unit signature is turned into an exact class pattern.
                request.AddClassFilter(ToClassPattern(signature));
            }
            else
            {
                // SCHEMA.NAME or NAME: any kind of unit of that name
                request.AddClassFilter("*." + signature.Trim().ToUpperInvariant());
            }
            bool enabled = Register(request);
            // Breakpoint is set only by whoever created this object; without it the result reaches
            // only the caller.
            if (Breakpoint != null)
            {
                Breakpoint.verified = enabled;
            }
            return enabled;
        }

        internal override void Hit()
        {
            // Disabling before base.Hit unregisters the one-shot request before the stopped event
            // goes out.
            if (_isEntry)
            {
                Disable();
            }
            base.Hit();
        }
    }

    /// <summary>
    /// A line breakpoint of a PL/SQL unit; verified once the unit is loaded and the line has code
    /// </summary>
    internal class DALineBreakpoint : DABreakpointBase
    {
        private readonly DASource _source;

        /// <summary>
        /// Line number in the client's numbering, as it arrived in the request.
        /// </summary>
        internal int Line { get; }

        internal DALineBreakpoint(DAT.SourceBreakpoint sourceBreakpoint, DASource source, DebugSessionContext ctx) : base(ctx)
        {
            _source = source;
            Line = sourceBreakpoint.line;
            // Starts unverified with a new id; Enable fills in verified and message.
            Breakpoint = new DAT.Breakpoint(sourceBreakpoint.line, source.ProtocolSource)
            {
                id = ctx.BPManager.NextBreakpointId(),
                verified = false
            };
        }

        protected override string StopReason
        {
            get { return "breakpoint"; }
        }

        internal override bool Enable()
        {
            if (VM == null || Request != null)
            {
                return Request != null;
            }
            int jdwpLine = Ctx.LinesStartAt1 ? Line : Line + 1;
            // Unit not loaded: a class-prepare request is placed so the load later runs
            // EnableBreakpoints on the source. Only the first matching type is used.
            if (!VM.GetClassesFromSignature(_source.Signature, out List<JDWPRefType> types) || types.Count == 0)
            {
                Breakpoint.message = "The unit is not loaded yet";
                _source.EnsureClassPrepareRequest();
                return false;
            }
            // No location for this line means no executable code there; the breakpoint stays
            // unverified with no request.
            if (!types[0].GetLocationOfLine(jdwpLine, out JDWPLocation location))
            {
                Breakpoint.message = "No code at this line";
                return false;
            }
            // verified follows the registration result, and the message is cleared on success.
            Breakpoint.verified = Register(VM.EventRequestManager.CreateBreakpointRequest(location));
            Breakpoint.message = Breakpoint.verified ? null : "The database refused the breakpoint";
            return Breakpoint.verified;
        }
    }

    /// <summary>
    /// Stops when the PL/SQL code raises an exception ('all': also the ones it handles; 'uncaught')
    /// </summary>
    internal class DAExceptionBreakpoint : DABreakpointBase
    {
        /// <summary>
        /// The two filter ids SetExceptionBreakpoints accepts; any other filter makes it throw.
        /// </summary>
        internal const string AllFilter = "all";
        internal const string UncaughtFilter = "uncaught";

        internal string Filter { get; }

        internal DAExceptionBreakpoint(string filter, DebugSessionContext ctx) : base(ctx)
        {
            Filter = filter;
            // An exception breakpoint has no line or source, only an id.
            Breakpoint = new DAT.Breakpoint(null, null) { id = ctx.BPManager.NextBreakpointId() };
        }

        protected override string StopReason
        {
            get { return "exception"; }
        }

        protected override string HitText()
        {
            // Description of the last exception the database session recorded; null when no
            // session or no information is available.
            return Ctx.DBSession?.GetLastExceptionInfo()?.description;
        }

        internal override bool Enable()
        {
            if (VM == null || Request != null)
            {
                return Request != null;
            }
            // Caught exceptions are requested only for the "all" filter; uncaught ones for both
            // filters.
            Breakpoint.verified = Register(VM.EventRequestManager.CreateExceptionRequest(null, Filter == AllFilter, true));
            return Breakpoint.verified;
        }
    }

    /// <summary>
    /// The breakpoints of a session: what the client set, and the JDWP requests that back them
    /// </summary>
    internal class BPManager
    {
        private readonly DebugSessionContext _ctx;
        /// <summary>
        /// Request id to breakpoint, filled by Register and emptied by Unregister.
        /// </summary>
        private readonly ConcurrentDictionary<int, DABreakpointBase> _active = new ConcurrentDictionary<int, DABreakpointBase>();
        /// <summary>
        /// One DASource per unit signature for the whole session, so a later SetBreakpoints call
        /// for the same unit replaces that unit's list; guarded by locking on the dictionary
        /// itself.
        /// </summary>
        private readonly Dictionary<string, DASource> _sources = new Dictionary<string, DASource>();
        private List<DAFunctionBreakpoint> _functionBreakpoints = new List<DAFunctionBreakpoint>();
        private List<DAExceptionBreakpoint> _exceptionBreakpoints = new List<DAExceptionBreakpoint>();
        /// <summary>
        /// Incremented before use, so the first id handed out is 1.
        /// </summary>
        private int _lastBreakpointId;

        internal BPManager(DebugSessionContext ctx)
        {
            _ctx = ctx;
        }

        internal int NextBreakpointId()
        {
            // Interlocked keeps ids unique even if breakpoints are created on several threads.
            return System.Threading.Interlocked.Increment(ref _lastBreakpointId);
        }

        internal DABreakpointBase GetActiveBreakpoint(int requestID)
        {
            _active.TryGetValue(requestID, out DABreakpointBase bp);
            return bp;
        }

        internal void Register(int requestID, DABreakpointBase bp)
        {
            _active[requestID] = bp;
        }

        internal void Unregister(int requestID)
        {
            _active.TryRemove(requestID, out _);
        }

        internal DAT.Breakpoint[] SetBreakpoints(DAT.Source source, DAT.SourceBreakpoint[] breakpoints)
        {
            // A source whose signature cannot be resolved is rejected before any DASource is
            // created.
            string signature = DASource.GetSignature(source);
            if (string.IsNullOrEmpty(signature))
            {
                throw new System.Exception(ErrorStrings.DASourceNotInitialized);
            }
            DASource daSource;
            // Get-or-create under the lock so two requests for the same unit share one DASource.
            lock (_sources)
            {
                if (!_sources.TryGetValue(signature, out daSource))
                {
                    daSource = new DASource(signature, source, _ctx);
                    _sources[signature] = daSource;
                }
            }
            // A null list counts as empty, which disables every breakpoint of that unit.
            return daSource.SetBreakpoints(breakpoints ?? new DAT.SourceBreakpoint[0]);
        }

        internal DAT.Breakpoint[] SetFunctionBreakpoints(DAT.FunctionBreakpoint[] breakpoints)
        {
            // The old requests are disabled before the list is replaced, so none stay registered.
            _functionBreakpoints.ForEach(bp => bp.Disable());
            _functionBreakpoints = new List<DAFunctionBreakpoint>();
            foreach (DAT.FunctionBreakpoint fbp in breakpoints ?? new DAT.FunctionBreakpoint[0])
            {
                // Breakpoint is assigned before Enable so Enable can mark it verified.
                DAFunctionBreakpoint bp = new DAFunctionBreakpoint(fbp, _ctx, false)
                {
                    Breakpoint = new DAT.Breakpoint(null, null) { id = NextBreakpointId() }
                };
                // The result is ignored: a pending breakpoint stays in the list for EnableAll and
                // is returned unverified.
                bp.Enable();
                _functionBreakpoints.Add(bp);
            }
            return _functionBreakpoints.ConvertAll(bp => bp.Breakpoint).ToArray();
        }

        internal DAT.Breakpoint[] SetExceptionBreakpoints(string[] filters)
        {
            _exceptionBreakpoints.ForEach(bp => bp.Disable());
            _exceptionBreakpoints = new List<DAExceptionBreakpoint>();
            foreach (string filter in filters ?? new string[0])
            {
                // The throw comes after earlier filters of the same call were already enabled and
                // added, and those stay in the list.
                if (filter != DAExceptionBreakpoint.AllFilter && filter != DAExceptionBreakpoint.UncaughtFilter)
                {
                    throw new System.Exception($"Unknown exception filter '{filter}'");
                }
                DAExceptionBreakpoint bp = new DAExceptionBreakpoint(filter, _ctx);
                bp.Enable();
                _exceptionBreakpoints.Add(bp);
            }
            return _exceptionBreakpoints.ConvertAll(bp => bp.Breakpoint).ToArray();
        }

        /// <summary>
        /// Sets in the database every breakpoint the client set before it connected; reports the ones that got verified
        /// </summary>
        internal void EnableAll()
        {
            List<DASource> sources;
            lock (_sources)
            {
                // Copy under the lock, then enable outside it, so SetBreakpoints is not blocked
                // while the database is called.
                sources = new List<DASource>(_sources.Values);
            }
            sources.ForEach(s => s.EnableBreakpoints());
            foreach (DAFunctionBreakpoint bp in _functionBreakpoints)
            {
                // Only pending breakpoints are retried, and only those that become verified are
                // reported.
                if (bp.Request == null && bp.Enable())
                {
                    _ctx.Session.SendEvent(new DAE.BreakpointEvent(new DAE.BreakpointEventBody() { reason = "changed", breakpoint = bp.Breakpoint }));
                }
            }
            // Exception breakpoints are enabled without sending any event.
            _exceptionBreakpoints.ForEach(bp => bp.Enable());
        }
    }
}
