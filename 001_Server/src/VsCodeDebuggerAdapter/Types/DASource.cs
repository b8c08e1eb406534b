/*
 * Keeps the line breakpoints of one PL/SQL unit and, statically, a two-way map between unit
 * signatures and sourceReference numbers. BPManager creates one DASource per signature.
 * SetBreakpoints replaces its whole breakpoint list. A breakpoint whose unit is not loaded calls
 * EnsureClassPrepareRequest, which places one class-prepare request carrying this DASource. When
 * the unit loads, UpdateSourceStatus runs EnableBreakpoints, which sends a "changed" event for
 * each breakpoint that became verified.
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
    /// A PL/SQL unit the client set line breakpoints in; its breakpoints are set when the unit gets loaded (CLASS_PREPARE)
    /// </summary>
    internal class DASource
    {
        /// <summary>
        /// Static, so every session in the process shares these numbers; the two dictionaries hold
        /// the same mapping in both directions.
        /// </summary>
        private static readonly ConcurrentDictionary<string, int> s_references = new ConcurrentDictionary<string, int>();
        private static readonly ConcurrentDictionary<int, string> s_signatures = new ConcurrentDictionary<int, string>();
        /// <summary>
        /// Starts at 0 and is incremented before use, so references start at 1, and 0 never names a
        /// unit.
        /// </summary>
        private static int s_lastReference;

        private readonly DebugSessionContext _ctx;
        /// <summary>
        /// Replaced as a whole by SetBreakpoints, never edited in place.
        /// </summary>
        private List<DALineBreakpoint> _breakpoints = new List<DALineBreakpoint>();
        private JDWPClassPrepareRequest _prepareRequest;

        internal string Signature { get; }
        internal DAT.Source ProtocolSource { get; }

        internal DASource(string signature, DAT.Source source, DebugSessionContext ctx)
        {
            Signature = signature;
            ProtocolSource = source;
            _ctx = ctx;
        }

        /// <summary>
        /// The sourceReference of a unit (stable for the process); the source request gets its text from the database
        /// </summary>
        internal static int GetSourceReference(string signature)
        {
            // The first request for a signature takes the next number and records the reverse
            // entry; later requests get the same number.
            return s_references.GetOrAdd(signature, sig =>
            {
                int reference = System.Threading.Interlocked.Increment(ref s_lastReference);
                s_signatures[reference] = sig;
                return reference;
            });
        }

        internal static string GetSignature(int sourceReference)
        {
            // An unknown reference gives null.
            s_signatures.TryGetValue(sourceReference, out string signature);
            return signature;
        }

        /// <summary>
        /// The unit signature a client source names: its sourceReference, an oracle:/// URI, or the signature itself
        /// </summary>
        internal static string GetSignature(DAT.Source source)
        {
            if (source == null)
            {
                return null;
            }
            // Only a positive reference this process handed out is used; otherwise the path, or
            // the name when there is no path, is parsed.
            if (source.sourceReference.HasValue && source.sourceReference.Value > 0 && GetSignature(source.sourceReference.Value) != null)
            {
                return GetSignature(source.sourceReference.Value);
            }
            return Utilities.GetPLSQLSignatureFromSourceName(source.path ?? source.name);
        }

        internal static DAT.Source CreateProtocolSource(DAFrameInfo frameInfo)
        {
            // A frame without a unit signature gets no source.
            if (string.IsNullOrEmpty(frameInfo.Signature))
            {
                return null;
            }
            // The name is the program name when the signature could be parsed, else the signature;
            // path carries the signature.
            return new DAT.Source()
            {
                name = string.IsNullOrEmpty(frameInfo.ProgramName) ? frameInfo.Signature : frameInfo.ProgramName,
                path = frameInfo.Signature,
                sourceReference = GetSourceReference(frameInfo.Signature)
            };
        }

        internal DAT.Breakpoint[] SetBreakpoints(DAT.SourceBreakpoint[] breakpoints)
        {
            // The old requests are disabled before the new breakpoints are created and enabled.
            _breakpoints.ForEach(bp => bp.Disable());
            List<DALineBreakpoint> created = new List<DALineBreakpoint>();
            foreach (DAT.SourceBreakpoint sbp in breakpoints)
            {
                DALineBreakpoint bp = new DALineBreakpoint(sbp, this, _ctx);
                bp.Enable();
                created.Add(bp);
            }
            _breakpoints = created;
            return created.ConvertAll(bp => bp.Breakpoint).ToArray();
        }

        internal void EnableBreakpoints()
        {
            // Iterates a copy of the list.
            foreach (DALineBreakpoint bp in _breakpoints.ToArray())
            {
                // Verified breakpoints are skipped, so each one is reported as changed only once.
                if (bp.Request == null && bp.Enable())
                {
                    SendChanged(bp);
                }
            }
        }

        /// <summary>
        /// Asks the database to report the loading of the unit
        /// </summary>
        internal void EnsureClassPrepareRequest()
        {
            JDWPVirtualMachine vm = _ctx.DBSession?.VirtualMachine;
            // At most one request per source is kept; with no virtual machine nothing is
            // requested.
            if (_prepareRequest != null || vm == null)
            {
                return;
            }
            JDWPClassPrepareRequest request = vm.EventRequestManager.CreateClassPrepareRequest();
            request.AddClassFilter(Utilities.ConvertToInputSignatureFormat(Signature));
            // Carries this DASource on the request so the class-prepare event can be traced back
            // to it.
            request.DataContext = this;
            // A refused request is not kept, so the next failed Enable asks again.
            if (request.Enable())
            {
                _prepareRequest = request;
            }
        }

        /// <summary>
        /// The unit got loaded: set its pending breakpoints and tell the client which are verified now
        /// </summary>
        internal void UpdateSourceStatus(JDWPClassPrepareEvent classEvent)
        {
            // Only the event's signature is used, for the log; EnableBreakpoints itself retries
            // the pending breakpoints.
            Logger.Log("Source loaded: " + classEvent.RefType?.Signature);
            EnableBreakpoints();
        }

        private void SendChanged(DALineBreakpoint bp)
        {
            _ctx.Session.SendEvent(new DAE.BreakpointEvent(new DAE.BreakpointEventBody()
            {
                reason = "changed",
                breakpoint = bp.Breakpoint
            }));
        }
    }
}
