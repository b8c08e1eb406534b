/*
 * Bridges a debug adapter client and a database's debugger by speaking JDWP over an already
 * connected socket. Start performs the handshake on a background thread, starts the JDWP virtual
 * machine, and then turns each queued JDWP event into adapter events, breakpoint hits or VM
 * resumes. The VM_INIT event parks that thread until StartBlockExecution signals that
 * configuration is complete, so no code runs before the client has set its breakpoints. Request
 * handlers for threads, frames, scopes, variables, evaluation and stepping read frame and variable
 * caches that are filled lazily and emptied at every stop. Terminate and Dispose tear the session
 * down once, guarded by the running flag.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using DA = QuaveVel.DebugAdapterProtocol;
using ODT = VelreNia;
using QuaveVel.Common;
using QuaveVel.VsCodeDebuggerAdapter.Types;
using QuaveVel.DebugAdapterProtocol.Protocol;
using QuaveVel.DebugAdapterProtocol.Responses;

namespace QuaveVel.VsCodeDebuggerAdapter.Server
{
    internal class DatabaseDebugSession : IDisposable
    {
        #region InnerTypes
        /// <summary>
        /// Carries no data; NotifyReady raises DebugSessionReady with null in its place.
        /// </summary>
        internal class DebugSessionReadyArguments
        {
            public DebugSessionReadyArguments()
            {
            }
        }

        /// <summary>
        /// Handlers get the session as sender and return a flag; NotifyReady discards that flag.
        /// </summary>
        internal delegate bool DebugSessionReadyHandler(Object sender, DebugSessionReadyArguments e);

        /// <summary>
        /// Raised with the session context when the VM has started (VM_INIT) and when the session
        /// has ended (Terminate).
        /// </summary>
        internal delegate void VMEventHanlder(DebugSessionContext dsc);
        #endregion

        #region Events
        internal event VMEventHanlder VMStartedEvent;
        internal event VMEventHanlder VMExitedEvent;
        internal event DebugSessionReadyHandler DebugSessionReady;

        /// <summary>
        /// Being static, this one signal is shared by every session in the process; it starts
        /// unsignaled and auto-resets after releasing a single waiter, the event thread blocked in
        /// the VM_INIT case.
        /// </summary>
        internal static AutoResetEvent _configCompleteEvent = new AutoResetEvent(false);
        #endregion

        /// <summary>
        /// Supplies the schema, object, type, connection and session values used to build source
        /// URIs for the entry breakpoint and for each stack frame.
        /// </summary>
        internal DatabaseDebuggingSessionInitializer SessionIntializer;

        #region Properties

        /// <summary>
        /// Holds the containers whose ids are handed to the client as variablesReference values; it
        /// is emptied at every stop, so ids from an earlier stop no longer resolve.
        /// </summary>
        internal QuaveVel.VsCodeDebuggerAdapter.Types.DAObjectReferenceContainer<QuaveVel.VsCodeDebuggerAdapter.Types.DAVariablesContainer> VariablesReferencesContainer
        {
            get
            {
                return _variablesReferencesContainer;
            }
        }

        /// <summary>
        /// Null before Start and again after Terminate has run.
        /// </summary>
        internal ODT.JDWP.JDWPVirtualMachine VirtualMachine
        {
            get
            {
                return _jdwpVirtualMachine;
            }
        }

        /// <summary>
        /// Set only when the VM_INIT event arrives; members that use it (thread requests, status,
        /// frames, stepping) need that event to have been processed.
        /// </summary>
        internal ODT.JDWP.JDWPThread VMThread
        {
            get
            {
                return _jdwpThread;
            }
        }

        /// <summary>
        /// Read by EnableInitialEvents during VM_INIT, so it must be set before the VM starts.
        /// </summary>
        internal bool StopOnEntry
        {
            get;
            set;
        }

        internal string EntryScript
        {
            get;
            set;
        }

        /// <summary>
        /// Must be assigned before Start: the event thread reads its culture, session, breakpoint
        /// manager and capabilities.
        /// </summary>
        internal DebugSessionContext SessionCtx
        {
            get;
            set;
        }

        /// <summary>
        /// Replaced on each EXCEPTION event and read back by GetLastExceptionInfo; null until the
        /// first one.
        /// </summary>
        protected DAException Exception
        {
            get;
            set;
        }
        #endregion

        /// <summary>
        /// Only stores the socket; nothing is sent or read until Start runs.
        /// </summary>
        internal DatabaseDebugSession(Socket connectedSocket)
        {
            m_vDebuggerSocket = connectedSocket;
        }
        internal void NotifyReady()
        {
            // Passes null arguments; with no subscribers nothing happens.
            DebugSessionReady?.Invoke(this, null);
        }
        /// <summary>
        /// Its signature matches DebugSessionReadyHandler, so it can be attached to
        /// DebugSessionReady and run through NotifyReady. Setting the event releases the event
        /// thread waiting in the VM_INIT case, which then resumes the VM, and the client is told
        /// that configuration is complete.
        /// </summary>
        public bool StartBlockExecution(Object sender, DatabaseDebugSession.DebugSessionReadyArguments e)
        {
            _configCompleteEvent.Set();
            SessionCtx.Session.SendEvent(new CalvaVoEvent(new ConfigCompleteEventBody()));
            return true;
        }

        internal void Start()
        {
            // Returns at once; all socket I/O and event handling happen on the new thread, and any
            // failure there ends in the finally block's Terminate rather than reaching the caller.
            using (var ml = new MethodLogger("Start DB debug session thread"))
            {
                // Create a virtual machine
                _jdwpVirtualMachine = new ODT.JDWP.JDWPVirtualMachine();

                // Create a thread to own the socket connection
                // It listens for event messages sent by the JDWP server
                // Event messages generated in response to execution control commands
                // (step, resume, continue, suspend etc) sent from the DA server
                Thread vmThread = new Thread(() =>
                {
                    try
                    {
                        Logger.Log("Debug Session started- Database connected");

                        // Applies the session's culture to this thread so that messages built
                        // here, such as the ErrorStrings texts, follow the client's language.
                        Thread.CurrentThread.CurrentUICulture = Thread.CurrentThread.CurrentCulture = SessionCtx.UICulture;

                        Logger.Log("Accepted a connection from a DB server");

                        // The JDWP protocol requires that the debugger send a JDWP-Handshake
                        // message to the VM server for verification
                        m_vDebuggerSocket.Send(System.Text.Encoding.UTF8.GetBytes("JDWP-Handshake"));
                        // Sized to the 14 characters of the handshake text; the VM is expected to
                        // echo exactly those bytes, and anything else is treated as a failed
                        // handshake.
                        byte[] handshakeResponseBytes = new byte["JDWP-Handshake".Length];
                        m_vDebuggerSocket.Receive(handshakeResponseBytes);
                        if (!System.Text.Encoding.UTF8.GetString(handshakeResponseBytes).Equals("JDWP-Handshake"))
                        {
                            throw new Exception(ErrorStrings.DBServerHandshakeFailed);
                        }

                        // From here the JDWP virtual machine takes over the socket; incoming
                        // packets reach this thread only as events in its JDWPEventsQueue.
                        if (!_jdwpVirtualMachine.Start(m_vDebuggerSocket))
                        {
                            throw new Exception(ErrorStrings.DBServerVMFailedToStart);
                        }

                        // Runs after Start because it reads properties the VM reports, and before
                        // the loop so the client knows whether restart frame (PopFrame) is
                        // offered.
                        UpdateDebuggerCapabilities();

                        // Set only once the handshake and VM start have succeeded; until then
                        // Terminate, including the one in the finally block, does nothing.
                        _running = true;

                        // Process events from the queue
                        BlockingCollection<ODT.JDWP.JDWPEvent> eventQueue = _jdwpVirtualMachine.JDWPEventsQueue;
                        CancellationToken ct = _jdwpVirtualMachine.CancellationToken;
                        // Ends when Terminate clears the running flag, when the queue is marked
                        // complete, or when the VM's token is cancelled.
                        while (_running && !eventQueue.IsCompleted && !ct.IsCancellationRequested)
                        {
                            try
                            {
                                // Blocks until an event arrives; if the token is cancelled while
                                // waiting it throws, and the exception ends the loop through the
                                // outer catch and finally.
                                ODT.JDWP.JDWPEvent receivedEvent = eventQueue.Take(ct);
                                Logger.Log(String.Format("Received {0} event", receivedEvent.EventKind));

                                switch (receivedEvent.EventKind)
                                {
                                    // Stopping due to execution control event
                                    case ODT.JDWP.JDWPEventKind.SINGLE_STEP:
                                        {
                                            ODT.JDWP.JDWPStepEvent stepEvent = (ODT.JDWP.JDWPStepEvent)receivedEvent;
                                            ODT.JDWP.JDWPEventRequest request;
                                            // The step request is disabled once it fires, so each
                                            // request created by Step yields a single stop, and
                                            // the next step needs a new request.
                                            if (stepEvent.GetEventRequest(out request))
                                            {
                                                request.Disable();
                                            }
                                            // Frame and variable ids from the previous stop are
                                            // dropped before the client is told about the new one,
                                            // so its next stackTrace request rebuilds them.
                                            ClearStackInformation();
                                            SessionCtx.Session.SendEvent(new DA.Events.StoppedEvent(new DA.Events.StoppedEventBody()
                                            {
                                                reason = "step",
                                                description = "Stopped on single step",
                                                threadId = VirtualMachine.ID
                                            }));
                                            break;
                                        }

                                    // Stopping due to execution control event
                                    case ODT.JDWP.JDWPEventKind.BREAKPOINT:
                                        {
                                            ODT.JDWP.JDWPBreakpointEvent breakpointEvent = (ODT.JDWP.JDWPBreakpointEvent)receivedEvent;
                                            ODT.JDWP.JDWPEventRequest request;
                                            
                                            // A breakpoint that arrives together with a step event
                                            // is not handled here; the SINGLE_STEP case reports
                                            // that stop, so the client sees it once.
                                            if (breakpointEvent.GetEventRequest(out request) && !breakpointEvent.IsWithStepEvent)
                                            {
                                                ClearStackInformation();
                                                // The JDWP request id is the key under which the
                                                // breakpoint manager registered the breakpoint; an
                                                // unknown id gives null and the hit is ignored.
                                                DABreakpointBase hitBP = SessionCtx.BPManager.GetActiveBreakpoint((int)request.RequestID);
                                                hitBP?.Hit();
                                            }
                                            break;
                                        }

                                    // Stopping due to execution control event
                                    case ODT.JDWP.JDWPEventKind.METHOD_ENTRY:
                                        {
                                            ODT.JDWP.JDWPMethodEntryEvent methodEvent = (ODT.JDWP.JDWPMethodEntryEvent)receivedEvent;
                                            ODT.JDWP.JDWPEventRequest request;
                                            
                                            // Method entry requests are how function breakpoints
                                            // surface, including the stop on entry breakpoint
                                            // created in EnableInitialEvents.
                                            if (methodEvent.GetEventRequest(out request))
                                            {
                                                ClearStackInformation();
                                                DABreakpointBase hitBP = SessionCtx.BPManager.GetActiveBreakpoint((int)request.RequestID);
                                                hitBP?.Hit();
                                            }

                                            break;
                                        }

                                    // Event indicating that the VM has been instantiated
                                    case ODT.JDWP.JDWPEventKind.VM_INIT:
                                        {
                                            ODT.JDWP.JDWPVMStartEvent vmEvent = (ODT.JDWP.JDWPVMStartEvent)receivedEvent;
                                            // Stored before EnableInitialEvents, whose thread
                                            // start and death requests filter on this thread's id.
                                            _jdwpThread = vmEvent.Thread;
                                            EnableInitialEvents();

                                            // Notify the Debug Adapter that we are ready to process requests
                                            VMStartedEvent?.Invoke(SessionCtx);
                                            // Blocks this thread until StartBlockExecution
                                            // signals; while waiting, no further events are taken
                                            // from the queue and the VM stays suspended.
                                            _configCompleteEvent.WaitOne();

                                            // Let the execution begin only after config completes
                                            _jdwpVirtualMachine.Resume();
                                           
                                            break;
                                        }

                                    // Event indicating that a source unit has been loaded/unloaded (PL/SQL object created/destroyed)
                                    case ODT.JDWP.JDWPEventKind.CLASS_PREPARE:
                                        {
                                            ODT.JDWP.JDWPClassPrepareEvent classEvent = (ODT.JDWP.JDWPClassPrepareEvent)receivedEvent;
                                            ODT.JDWP.JDWPEventRequest request;
                                            // Defaults to NONE, so an event with no matching
                                            // request never triggers a resume.
                                            ODT.JDWP.JDWPSuspendPolicy sp = ODT.JDWP.JDWPSuspendPolicy.NONE;
                                            if (classEvent.GetEventRequest(out request))
                                            {
                                                sp = request.SuspendPolicy;
                                            }
                                            Logger.Log("Loaded source " + classEvent.RefType.Signature);

                                            (request?.DataContext as DASource)?.UpdateSourceStatus(classEvent);

                                            // A request with any suspend policy other than NONE
                                            // leaves the VM suspended; resuming here keeps
                                            // execution going after the source has been updated.
                                            if (sp != ODT.JDWP.JDWPSuspendPolicy.NONE)
                                            {
                                                _jdwpVirtualMachine.Resume();
                                            }
                                            break;
                                        }
                                    // Event indicating that a class (type) has been loaded (PL/SQL object created)
                                    case ODT.JDWP.JDWPEventKind.CLASS_LOAD:
                                        {
                                            break;
                                        }
                                    // Event indicating that a class (type) has been unloaded (PL/SQL object destroyed)
                                    case ODT.JDWP.JDWPEventKind.CLASS_UNLOAD:
                                        {
                                            break;
                                        }
                                    // Fired when the thread start event variable has been changed
                                    case ODT.JDWP.JDWPEventKind.THREAD_START:
                                        {
                                            break;
                                        }

                                    // Fired when the thread end event variable has been changed from zero to a non-zero value
                                    case ODT.JDWP.JDWPEventKind.THREAD_END:
                                        {
                                            break;
                                        }

                                    // Method exit
                                    case ODT.JDWP.JDWPEventKind.METHOD_EXIT:
                                        {
                                            break;
                                        }

                                    // Stopping due to execution control event
                                    case ODT.JDWP.JDWPEventKind.FRAME_POP:
                                        {
                                            break;
                                        }

                                    // Field access (read)
                                    case ODT.JDWP.JDWPEventKind.FIELD_ACCESS:
                                        {
                                            ODT.JDWP.JDWPEventRequest request;
                                            if (((ODT.JDWP.JDWPFieldEvent)receivedEvent).GetEventRequest(out request))
                                            {
                                                DABreakpointBase hitBP = SessionCtx.BPManager.GetActiveBreakpoint((int)request.RequestID);
                                                hitBP?.Hit();
                                            }

                                            break;
                                        }

                                    // Field modification
                                    case ODT.JDWP.JDWPEventKind.FIELD_MODIFICATION:
                                        {
                                            ODT.JDWP.JDWPEventRequest request;
                                            if (((ODT.JDWP.JDWPFieldEvent)receivedEvent).GetEventRequest(out request))
                                            {
                                                DABreakpointBase hitBP = SessionCtx.BPManager.GetActiveBreakpoint((int)request.RequestID);
                                                hitBP?.Hit();
                                            }

                                            break;
                                        }

                                    // Exception hit
                                    case ODT.JDWP.JDWPEventKind.EXCEPTION:
                                        {
                                            ODT.JDWP.JDWPExceptionEvent exEvent = (ODT.JDWP.JDWPExceptionEvent)receivedEvent;
                                            // Kept before the breakpoint is looked up, so
                                            // exception info stays available even when no matching
                                            // breakpoint exists.
                                            Exception = new DAException(exEvent);
                                            ClearStackInformation();
                                            ODT.JDWP.JDWPEventRequest request;
                                            if (exEvent.GetEventRequest(out request))
                                            {
                                                DABreakpointBase hitBP = SessionCtx.BPManager.GetActiveBreakpoint((int)request.RequestID);

                                                if (hitBP != null)
                                                {
                                                    hitBP.Hit();
                                                    hitBP.Disable(); // Exception events are always one shot
                                                }
                                            }

                                            break;
                                        }

                                    // This kind and the ones above with empty bodies are logged
                                    // and otherwise ignored; they still lead to
                                    // SendOutstandingEvents below.
                                    case ODT.JDWP.JDWPEventKind.USER_DEFINED:
                                        {
                                            break;
                                        }

                                    // VM exit
                                    case ODT.JDWP.JDWPEventKind.VM_DEATH:
                                    case ODT.JDWP.JDWPEventKind.VM_DISCONNECTED:
                                        {
                                            // Both the end and the disconnect of the VM tear the
                                            // session down; Terminate clears the running flag,
                                            // which ends the loop.
                                            Terminate();
                                            break;
                                        }

                                    default:
                                        {
                                            break;
                                        }
                                }

                                // Asked after every handled event, whatever its kind, to send the
                                // events the session has queued.
                                SessionCtx.Session.SendOutstandingEvents();

                            }
                            catch (Exception ex)
                            {
                                // Rethrowing passes the failure to the outer catch, which logs it
                                // and leaves the loop; the finally block then terminates the
                                // session.
                                throw ex;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.Log("The DB server processing thread terminated");
                        Logger.Log(e);
                    }
                    finally
                    {
                        // Runs on every exit path; Terminate is idempotent through its running
                        // check, so a second call from VM_DEATH or Dispose is harmless.
                        Terminate();
                        Logger.Log("Debug Session terminated- Database disconnected");
                    }
                });

                vmThread.Start();
            }
        }

        /// <summary>
        /// Called from the VM_INIT case after the VM thread is known. Always returns true; failures
        /// inside the requests are not reflected in the result.
        /// </summary>
        internal bool EnableInitialEvents()
        {
            using (var ml = new MethodLogger("Enable start-up VM events"))
            {
                bool result = true;

                if (StopOnEntry)
                {
                    // Always create a breakpoint on an entry to a function/procedure/trigger
                    bool isLocalResource = false;
                    // The source URI built from the initializer's object details names the
                    // function, so the breakpoint fires through a METHOD_ENTRY event when that
                    // object is entered.
                    string entryFunctionSource = Utilities.GetFSProviderSourceUri(SessionIntializer._schemaName,
                                                SessionIntializer._objectName, SessionIntializer._objectType,
                                                SessionIntializer._connectionName, SessionIntializer._sessionId,
                                                SessionIntializer._connectionUri, out isLocalResource);

                    DAFunctionBreakpoint ep = new DAFunctionBreakpoint(new QuaveVel.DebugAdapterProtocol.Types.FunctionBreakpoint()
                    {
                        name = entryFunctionSource
                    },
                    SessionCtx, true);
                    // An empty protocol breakpoint is attached before Enable, since this
                    // breakpoint comes from no client request.
                    ep.Breakpoint = new QuaveVel.DebugAdapterProtocol.Types.Breakpoint(null, null);
                    ep.Enable();
                }

                // Request thread start events
                ODT.JDWP.JDWPThreadStartRequest treq = _jdwpVirtualMachine.EventRequestManager.CreateThreadStartRequest();
                // Restricting to the VM's own thread keeps start events for other threads out of
                // the queue.
                treq.AddThreadOnlyFilter(_jdwpThread.ID);
                treq.Enable();

                // Request a THREADEND event to be called 
                ODT.JDWP.JDWPThreadDeathRequest or = _jdwpVirtualMachine.EventRequestManager.CreateThreadDeathRequest();
                or.AddThreadOnlyFilter(_jdwpThread.ID);
                or.Enable();

                return result;
            }
        }

        /// <summary>
        /// Null when no exception event has been seen in this session.
        /// </summary>
        internal DA.Responses.ExceptionInfoResponseBody GetLastExceptionInfo()
        {
            return Exception?.GetExceptionInfo();
        }
        /// <summary>
        /// Reports MONITOR for a thread idling in the built-in idle frame and otherwise asks JDWP
        /// for the real status. Returns false, with status left at ZOMBIE, when there is no top
        /// frame, no frame signature, or the status query fails.
        /// </summary>
        internal bool GetThreadStatus(out ODT.JDWP.JDWPThreadStatus status)
        {
            using (var ml = new MethodLogger("Get thread status"))
            {
                status = ODT.JDWP.JDWPThreadStatus.ZOMBIE;

                string tname = null;
                ODT.JDWP.JDWPStackFrame frame;
                if (_jdwpThread.GetTopFrame(out frame))
                {
                    if (frame.GetFrameSignature(out tname))
                    {
                        // The idle frame is matched by its signature prefix; callers treat MONITOR
                        // as there being no user frames to show.
                        if (tname.StartsWith("L$Oracle/Builtin/IDLE"))
                        {
                            status = ODT.JDWP.JDWPThreadStatus.MONITOR;
                            return true;
                        }
                        else
                        {
                            int suspendStatus;
                            if (_jdwpThread.GetStatus(out status, out suspendStatus))
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// The adapter exposes exactly one thread, identified by the VM id; for an id of 1 the name
        /// is Thread1.
        /// </summary>
        internal QuaveVel.DebugAdapterProtocol.Types.Thread[] GetThreads()
        {
            using (var ml = new MethodLogger("Get threads"))
            {
                return new QuaveVel.DebugAdapterProtocol.Types.Thread[]
                    {
                    new QuaveVel.DebugAdapterProtocol.Types.Thread()
                    {
                        id = VirtualMachine.ID,
                        name = "Thread" + VirtualMachine.ID.ToString()
                    }
                    };
            }
        }

        internal QuaveVel.DebugAdapterProtocol.Types.StackFrame[] GetStackFrames()
        {
            using (var ml = new MethodLogger("Get stack frames"))
            {
                // Frames are fetched once per stop and then served from the cache;
                // ClearStackInformation empties it at the next stop.
                if (_stackFramesContainer.Count == 0)
                {
                    RetrieveStackFrames();
                }
                QuaveVel.DebugAdapterProtocol.Types.StackFrame[] stackFrames =
                                    new QuaveVel.DebugAdapterProtocol.Types.StackFrame[_stackFramesContainer.Count];
                int i = 0;
                foreach (DAStackFrame daf in _stackFramesContainer.GetAllReferencedObjects())
                {
                    QuaveVel.DebugAdapterProtocol.Types.StackFrame sf = daf.StackFrame;
                    // Update the URI for the source location if needed
                    bool isFileSystemSourceProvider = false;
                    string fileName = Utilities.GetFSProviderSourceUri(daf.FrameInfo.SchemaName, daf.FrameInfo.ProgramName, daf.FrameInfo.GetObjectType(), SessionIntializer._connectionName,
                                            SessionIntializer._sessionId, SessionIntializer._connectionUri, out isFileSystemSourceProvider);
                    // An empty result leaves the frame's own source unchanged.
                    if (!string.IsNullOrEmpty(fileName))
                    {
                        sf.source.path = fileName;
                        if (!isFileSystemSourceProvider)
                        {
                            // A reference of 0 tells the client to load the source by path rather
                            // than asking the adapter for its content.
                            sf.source.sourceReference = 0;
                        }
                    }
                    stackFrames[i++] = daf.StackFrame;
                }
                return stackFrames;
            }
        }

        /// <summary>
        /// Adds nothing when the thread status is unknown or MONITOR, or when fetching frames
        /// fails, so callers then see an empty frame list.
        /// </summary>
        void RetrieveStackFrames()
        {
            using (var ml = new MethodLogger("Retrieve stack frames"))
            {
                ODT.JDWP.JDWPThreadStatus status;
                if (GetThreadStatus(out status))
                {
                    if (status != ODT.JDWP.JDWPThreadStatus.MONITOR)
                    {
                        // Absent from the client capabilities means lines are treated as zero
                        // based.
                        bool linesStartAt1 = (SessionCtx.UICapabilities.linesStartAt1.HasValue ? SessionCtx.UICapabilities.linesStartAt1.Value : false);
                        List<ODT.JDWP.JDWPStackFrame> frames;
                        if (_jdwpThread.GetFrames(out frames))
                        {
                            Logger.Log(String.Format("Number of frames-{0}", frames.Count));
                            foreach (var sf in frames)
                            {
                                // Each frame gets an id from the container; those ids become the
                                // frameId values the client sends back for scopes, evaluation and
                                // restart.
                                _stackFramesContainer.AddReferencedObject(new DAStackFrame(sf, linesStartAt1));
                            }
                        }
                    }
                }
            }
        }

        internal QuaveVel.DebugAdapterProtocol.Types.Scope[] GetScopes(int frameId)
        {
            using (var ml = new MethodLogger(String.Format("Get scopes for frame : {0}", frameId)))
            {
                DAStackFrame frame;
                if (_stackFramesContainer.GetReferencedObject(frameId, out frame))
                {
                    // Scope variable containers are registered in the shared container, so their
                    // references stay valid only until the next stop.
                    return frame.GetScopes(this._variablesReferencesContainer);
                }
                return null;
            }
        }

        /// <summary>
        /// Returns false for an unknown frame id; otherwise the JDWP frame pop decides the result.
        /// It is offered only when UpdateDebuggerCapabilities set supportsRestartFrame.
        /// </summary>
        internal bool PopFrame(int frameId)
        {
            using (var ml = new MethodLogger(String.Format("Pop frame : {0}", frameId)))
            {
                DAStackFrame frame;
                if (_stackFramesContainer.GetReferencedObject(frameId, out frame))
                {
                    return frame.JDWPStackFrame.PopFrame();
                }
                return false;
            }
        }

        internal DAStackFrame GetFrame(int frameId)
        {
            using (var ml = new MethodLogger(String.Format("Get frame : {0}", frameId)))
            {
                DAStackFrame frame;
                // The lookup result is ignored; an unknown id returns the frame variable as the
                // lookup left it.
                _stackFramesContainer.GetReferencedObject(frameId, out frame);
                return frame;
            }
        }

        /// <summary>
        /// Returns the first frame the container enumerates, after fetching frames if the cache is
        /// empty; null when there are none.
        /// </summary>
        internal DAStackFrame GetTopStackFrame()
        {
            using (var ml = new MethodLogger("Get top stack frame"))
            {
                DAStackFrame topFrame = null;
                if (_stackFramesContainer.Count == 0)
                {
                    RetrieveStackFrames();
                }
                foreach (DAStackFrame frame in _stackFramesContainer.GetAllReferencedObjects())
                {
                    topFrame = frame;
                    break;
                }
                return topFrame;
            }
        }

        internal QuaveVel.DebugAdapterProtocol.Types.Variable[] GetVariables(DA.Requests.VariablesRequestArguments args)
        {
            using (var ml = new MethodLogger("Get variables"))
            {
                DAVariablesContainer container;
                // An unknown or stale reference yields null rather than an error.
                if (_variablesReferencesContainer.GetReferencedObject(args.variablesReference, out container))
                {
                    return container.GetVariables(args, _variablesReferencesContainer, SessionCtx.HexFormatting);
                }
                return null;
            }
        }

        internal DAVariablesContainer GetVariablesContainer(Int32 refId)
        {
            using (var ml = new MethodLogger(String.Format("Get variables container for id : {0}", refId)))
            {
                DAVariablesContainer contaier;
                _variablesReferencesContainer.GetReferencedObject(refId, out contaier);
                return contaier;
            }
        }

        internal DA.Protocol.Response EvaluateExpression(DA.Requests.EvaluateRequest req)
        {
            using (var ml = new MethodLogger("Evaluate expression"))
            {
                try
                {
                    var reqArgs = req.TypedArguments;
                    DAStackFrame frame;
                    // A missing frameId makes .Value throw, which the catch below turns into an
                    // error response.
                    _stackFramesContainer.GetReferencedObject(reqArgs.frameId.Value, out frame);

                    if (frame != null)
                    {
                        // Child values of the result are stored as a new container so the client
                        // can expand them with a variables request; without children the reference
                        // stays 0, meaning not expandable.
                        var result = Types.Expressions.DAExpressionResolver.ParseExpression(reqArgs.expression, frame);
                        if (result != null)
                        {
                            var children = result.GetChildren();
                            int variablesReference = 0;
                            if (children != null)
                            {
                                variablesReference = _variablesReferencesContainer.AddReferencedObject(new DAVariablesContainer(children, null));
                            }
                            var resp = new DA.Responses.EvaluateResponseBody()
                            {
                                result = result.GetValue(),
                                type = result.TypeName,
                                variablesReference = variablesReference,
                                namedVariables = result.GetNamedChildrenCount(),
                                indexedVariables = result.GetIndexedChildrenCount()
                            };

                            // A result of 255 becomes 0xFF; -1 parses as a long and becomes
                            // 0xFFFFFFFFFFFFFFFF; 18446744073709551615 fails as long but parses as
                            // ulong, giving 0xFFFFFFFFFFFFFFFF; non-numeric text is left
                            // unchanged.
                            if (SessionCtx.HexFormatting)
                            {
                                // if the result is a long or ulong, and the result should be formatted in hex, convert it now.
                                long val64;
                                if (Int64.TryParse(resp.result, out val64))
                                {
                                    resp.result = String.Format("0x{0:X}", val64);
                                }
                                else
                                {
                                    ulong uval64;
                                    if (UInt64.TryParse(resp.result, out uval64))
                                    {
                                        resp.result = String.Format("0x{0:X}", uval64);
                                    }
                                }
                            }


                            var evalResp = new DA.Responses.EvaluateResponse(req);
                            evalResp.Succeed(resp);
                            return evalResp;
                        }
                    }
                    // Reached when the frame id is unknown or the expression resolves to nothing;
                    // the failure carries an empty message.
                    var evalRespErr = new DA.Responses.EvaluateResponse(req);
                    evalRespErr.Fail(String.Empty, null);
                    return evalRespErr;
                }
                catch (Exception e)
                {
                    return SessionCtx.Session.CreateErrorResponse(req, req.GetHashCode(), e.Message, null, true, false);
                }
            }
        }

        /// <summary>
        /// Creates a fresh step request on the VM thread and resumes the VM, so the stop arrives
        /// later as a SINGLE_STEP event. Returns false without resuming when the request cannot be
        /// enabled.
        /// </summary>
        internal bool Step(QuaveVel.DebugAdapterProtocol.Types.SteppingGranularity? granularity, ODT.JDWP.JDWPStepDepth stepDepth)
        {
            using (var ml = new MethodLogger("Step"))
            {
                ODT.JDWP.JDWPStepSize stepSize;

                // Only instruction granularity selects the smallest step; statement, line or no
                // granularity all step by line.
                if (granularity.HasValue && (granularity.Value == QuaveVel.DebugAdapterProtocol.Types.SteppingGranularity.instruction))
                    stepSize = ODT.JDWP.JDWPStepSize.MIN;
                else
                    stepSize = ODT.JDWP.JDWPStepSize.LINE;

                ODT.JDWP.JDWPStepRequest sreq = _jdwpVirtualMachine.EventRequestManager.CreateStepRequest
                                            (_jdwpThread, (int)stepSize, (int)stepDepth);
                // The inclusion filter limits stepping to the database's program classes, and the
                // exclusion filter skips the block classes inside that set.
                sreq.AddClassFilter("$Oracle.*");
                sreq.AddClassExclusionFilter("$Oracle.block.*");
                if (sreq.Enable())
                {
                    return this.Continue();
                }
                return false;
            }
        }

        internal bool Continue()
        {
            using (var ml = new MethodLogger("Continue"))
            {
                return _jdwpVirtualMachine.Resume();
            }
        }

        internal bool Pause()
        {
            using (var ml = new MethodLogger("Pause"))
            {
                return _jdwpVirtualMachine.Suspend();
            }
        }

        /// <summary>
        /// Locked so that the event thread and Dispose cannot run the teardown at the same time;
        /// the running check makes every call after the first a no-op.
        /// </summary>
        internal void Terminate()
        {
            using (var ml = new MethodLogger("Terminate"))
            lock (this)
            {
                if (_running)
                {
                    _jdwpVirtualMachine?.Terminate();
                    // The thread id is read before the VM reference is cleared below; the order
                    // matters because VirtualMachine returns that field.
                    SessionCtx.Session.SendEvent(new DA.Events.ThreadEvent(new DA.Events.ThreadEventBody()
                    {
                        reason = "exited",
                        threadId = VirtualMachine.ID
                    }));
                    _jdwpVirtualMachine = null;
                    _running = false;
                    // Subscribers see the session already marked as not running.
                    VMExitedEvent?.Invoke(SessionCtx);
                }
            }
        }

        /// <summary>
        /// Called at each stop before the client is notified; it invalidates every frame id and
        /// variables reference handed out earlier.
        /// </summary>
        internal void ClearStackInformation()
        {
            using (var ml = new MethodLogger("Clear stack"))
            {
                _variablesReferencesContainer.RemoveAllReferencedObjects();
                _stackFramesContainer.RemoveAllReferencedObjects();
            }
        }

        void UpdateDebuggerCapabilities()
        {
            using (var ml = new MethodLogger("Update debugger capabilities"))
            {
                ODT.JDWP.JDWPVirtualMachinePropsNew props = _jdwpVirtualMachine.VMProperties;
                DA.Types.Capabilities caps = SessionCtx.DebuggerCapabilities;
                // Restart frame is advertised only when the VM reports that it can pop frames,
                // which PopFrame needs.
                caps.supportsRestartFrame = props.CanPopFrames;
                SessionCtx.Session.SendEvent(new DA.Events.CapabilitiesEvent(new DA.Events.CapabilitiesEventBody() { capabilities = caps }));
            }
        }
        #region IDisposable Support

        private Socket m_vDebuggerSocket;
        ODT.JDWP.JDWPVirtualMachine _jdwpVirtualMachine;
        ODT.JDWP.JDWPThread _jdwpThread;

        /// <summary>
        /// Frame ids given to the client index this cache; it is filled by RetrieveStackFrames and
        /// emptied by ClearStackInformation.
        /// </summary>
        readonly QuaveVel.VsCodeDebuggerAdapter.Types.DAObjectReferenceContainer<QuaveVel.VsCodeDebuggerAdapter.Types.DAStackFrame> _stackFramesContainer
                                    = new QuaveVel.VsCodeDebuggerAdapter.Types.DAObjectReferenceContainer<QuaveVel.VsCodeDebuggerAdapter.Types.DAStackFrame>();
        readonly QuaveVel.VsCodeDebuggerAdapter.Types.DAObjectReferenceContainer<QuaveVel.VsCodeDebuggerAdapter.Types.DAVariablesContainer> _variablesReferencesContainer
                        = new QuaveVel.VsCodeDebuggerAdapter.Types.DAObjectReferenceContainer<QuaveVel.VsCodeDebuggerAdapter.Types.DAVariablesContainer>();

        private bool _disposedValue = false; // To detect redundant calls
        /// <summary>
        /// Written on the event thread and by Terminate under its lock; true only between a
        /// successful VM start and teardown.
        /// </summary>
        private bool _running = false;

        /// <summary>
        /// Terminates the session on both paths; the socket is shut down and released only when
        /// called from Dispose, and only if it is still connected.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                Terminate();
                if (disposing)
                {                    
                    if (m_vDebuggerSocket != null && m_vDebuggerSocket.Connected)
                    {
                        m_vDebuggerSocket.Shutdown(SocketShutdown.Both);
                        m_vDebuggerSocket.Close();
                        m_vDebuggerSocket = null;
                    }
                }
                // Set even when nothing was released, so a repeated Dispose does nothing.
                _disposedValue = true;
            }
        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
