/*
 * Serves one Debug Adapter Protocol client. Start reads messages until the input ends or a
 * disconnect is handled, and Dispatch turns each one into a request through DAPRequestFactory. The
 * request then calls the matching ProcessRequest and PostProcessRequest overloads here. Responses
 * are written directly, while events go through a queue that is held back while a request is in
 * flight. Any event raised during that time, whether by a handler or by the database's thread,
 * therefore follows the request's response. Launch and attach register the shared
 * DebugSessionContext with DatabaseDebugSessionFactory, which attaches the database side once the
 * database connects. NotifyReady is then called from either OnVMStarted or the configurationDone
 * handler, whichever finds the other condition already met.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using QuaveVel.Common;
using QuaveVel.DebugAdapterProtocol.Events;
using QuaveVel.DebugAdapterProtocol.Protocol;
using QuaveVel.DebugAdapterProtocol.Requests;
using QuaveVel.DebugAdapterProtocol.Responses;
using QuaveVel.Errors;
using QuaveVel.VsCodeDebuggerAdapter.Types;
using QuaveVel.WebSocketIoAdapter;
using DAT = QuaveVel.DebugAdapterProtocol.Types;
using ODT = VelreNia;

namespace QuaveVel.VsCodeDebuggerAdapter.Server
{
    /// <summary>
    /// One debug session with a client: reads its requests, answers them through the database debug session, sends the events
    /// </summary>
    internal class DebugSession : IDebugRequestsProcessor, IDisposable
    {
        private readonly DAPMessageReader _reader;
        private readonly DAPMessageWriter _writer;
        /// <summary>
        /// Events wait here until no request is in flight. _eventsLock guards both this queue and
        /// _processingRequest, so a flag change and a flush never interleave.
        /// </summary>
        private readonly Queue<Event> _outstandingEvents = new Queue<Event>();
        private readonly object _eventsLock = new object();
        /// <summary>
        /// True from just before a request's handler runs until after its PostProcessRequest step.
        /// Events raised in between, including those sent by PostProcessRequest itself, are
        /// therefore written after the response.
        /// </summary>
        private bool _processingRequest;
        /// <summary>
        /// Set only by PostProcessRequest(DisconnectRequest). The loop in Start checks it before
        /// reading the next message.
        /// </summary>
        private bool _stopped;

        internal DebugSessionContext Context { get; }

        /// <summary>
        /// DebugServer passes the same network stream as input and output. The context is created
        /// here so that its Session points back to this instance.
        /// </summary>
        internal DebugSession(Stream input, Stream output)
        {
            _reader = new DAPMessageReader(input);
            _writer = new DAPMessageWriter(output);
            Context = new DebugSessionContext(this);
        }

        #region Message loop
        /// <summary>
        /// Processes the client's messages until 'disconnect' or the end of the input
        /// </summary>
        internal async Task Start()
        {
            while (!_stopped)
            {
                (string message, string error) = await _reader.ReadMessageAsync();
                // A message that could not be read is shown to the client as stderr output. The
                // loop then reads the next message instead of ending the session.
                if (error != null)
                {
                    ReportError(error);
                    continue;
                }
                // A null message with no error marks the end of the input, for example when the
                // client has closed the connection.
                if (message == null)
                {
                    break;
                }
                Dispatch(message);
            }
            // Reached both after a disconnect and at the end of the input. After a disconnect
            // DBSession is already null, so this second call only unregisters the context from the
            // factory again.
            EndDatabaseSession();
        }

        /// <summary>
        /// Parses one message, runs the request's ProcessRequest, writes its response, then runs
        /// PostProcessRequest. A handler exception becomes a RequestFailed response marked for the
        /// user, for example the InvalidOperationException that DBSession throws when no database
        /// is connected.
        /// </summary>
        private void Dispatch(string message)
        {
            JObject json;
            Request request;
            try
            {
                json = JObject.Parse(message);
                // Messages of any other type, such as responses sent by the client, give a null
                // request and are dropped below without an answer. Invalid JSON or a factory
                // exception is reported through ReportError.
                request = (string)json["type"] == "request" ? DAPRequestFactory.Create(json) : null;
            }
            catch (Exception ex)
            {
                ReportError(ex.Message);
                return;
            }
            if (request == null)
            {
                // Only a request whose command the factory cannot build gets the UnknownRequest
                // failure.
                if ((string)json["type"] == "request")
                {
                    SendUnsupported(json);
                }
                return;
            }

            // The flag is set under the lock, so SendEvent calls from other threads queue their
            // events instead of writing them around this request's response.
            lock (_eventsLock)
            {
                _processingRequest = true;
            }
            try
            {
                Response response;
                try
                {
                    response = request.ProcessAndCreateResponse(this);
                }
                catch (Exception ex)
                {
                    Logger.Log(ex);
                    response = CreateErrorResponse(request, (int)ErrorCodes.RequestFailed, ex.Message, null, true, false);
                }
                // The response is written before PostProcessRequest so that follow-up events, such
                // as initialized after initialize or stopped after pause, come after it on the
                // wire.
                _writer.Write(response);
                request.PostProcessMessageActions(this);
            }
            finally
            {
                // Cleared in finally so that a throwing Write or PostProcessRequest cannot hold
                // events back for good. The held events are flushed right after.
                lock (_eventsLock)
                {
                    _processingRequest = false;
                }
                SendOutstandingEvents();
            }
        }

        /// <summary>
        /// A message that could not be read: logged and shown to the user; the session goes on
        /// </summary>
        private void ReportError(string error)
        {
            Logger.Error(error);
            SendEvent(new OutputEvent(new OutputEventBody() { category = "stderr", output = error + Environment.NewLine }));
        }

        private void SendUnsupported(JObject json)
        {
            // The failure echoes the client's seq and command. A message without a seq gets 0.
            Response response = new Response((int?)json["seq"] ?? 0, (string)json["command"]);
            response.Fail($"Unknown request '{json["command"]}'", new DAT.Message() { id = (int)ErrorCodes.UnknownRequest, format = $"Unknown request '{json["command"]}'" });
            _writer.Write(response);
        }

        /// <summary>
        /// Queues an event; it goes out at once, or after the response of the request being processed
        /// </summary>
        internal void SendEvent(Event e)
        {
            // Every event is enqueued first, so events keep the order they were raised in, whether
            // they go out now or after a pending response.
            lock (_eventsLock)
            {
                _outstandingEvents.Enqueue(e);
            }
            SendOutstandingEvents();
        }

        /// <summary>
        /// Writes the queued events in order unless a request is in flight. The writes happen while
        /// the lock is held, so events from two threads never interleave on the stream.
        /// </summary>
        internal void SendOutstandingEvents()
        {
            lock (_eventsLock)
            {
                if (_processingRequest)
                {
                    return;
                }
                while (_outstandingEvents.Count > 0)
                {
                    try
                    {
                        _writer.Write(_outstandingEvents.Dequeue());
                    }
                    catch (Exception ex)
                    {
                        // the client went away
                        Logger.Log(ex);
                        // When a write fails, the remaining queued events are discarded, which
                        // also ends the loop. Events queued later are still attempted.
                        _outstandingEvents.Clear();
                    }
                }
            }
        }

        /// <summary>
        /// format serves as both the response's message and the format of the attached DAT.Message.
        /// id, variables, showUser and sendTelemetry are passed through unchanged.
        /// </summary>
        internal Response CreateErrorResponse(Request req, int id, string format, Dictionary<string, object> variables, bool showUser, bool sendTelemetry)
        {
            Response response = new Response(req);
            response.Fail(format, new DAT.Message() { id = id, format = format, variables = variables, showUser = showUser, sendTelemetry = sendTelemetry });
            return response;
        }

        private Response NotSupported(Request req)
        {
            // Uses error code NotSupported with showUser false, so the failure is not flagged for
            // display to the user.
            return CreateErrorResponse(req, (int)ErrorCodes.NotSupported, $"The request '{req.command}' is not supported by the PL/SQL debugger", null, false, false);
        }

        private Response Succeed(Response response, ResponseBody body = null)
        {
            response.Succeed(body);
            return response;
        }

        /// <summary>
        /// Returns the connected database session, or throws when there is none or it has no
        /// VirtualMachine yet. Handlers that read it thus fail through Dispatch's catch rather than
        /// with a null reference.
        /// </summary>
        private DatabaseDebugSession DBSession
        {
            get
            {
                DatabaseDebugSession dbSession = Context.DBSession;
                if (dbSession == null || dbSession.VirtualMachine == null)
                {
                    throw new InvalidOperationException("The database is not connected to the debugger");
                }
                return dbSession;
            }
        }
        #endregion

        #region Database session events
        /// <summary>
        /// Raised by the database session when its virtual machine starts. It announces the thread
        /// under the VM's ID and enables all breakpoints set so far. It calls NotifyReady only if
        /// configurationDone has already arrived; otherwise the configurationDone handler calls it
        /// later.
        /// </summary>
        internal void OnVMStarted(DebugSessionContext ctx)
        {
            SendEvent(new ThreadEvent(new ThreadEventBody() { reason = "started", threadId = ctx.DBSession.VirtualMachine.ID }));
            ctx.BPManager.EnableAll();
            if (ctx.ConfigurationDone)
            {
                ctx.DBSession.NotifyReady();
            }
        }

        /// <summary>
        /// Reports the end of the database run to the client as a terminated event.
        /// </summary>
        internal void OnVMExited(DebugSessionContext ctx)
        {
            SendEvent(new TerminatedEvent(new TerminatedEventBody()));
        }

        /// <summary>
        /// First unregisters the context so that a database connecting later is not handed to this
        /// session, then detaches and disposes the database session. DBSession is cleared before
        /// Dispose, so later calls and the DBSession property find no session. Called from the
        /// disconnect handler, the end of Start and Dispose; repeated calls do nothing further on
        /// the database side.
        /// </summary>
        private void EndDatabaseSession()
        {
            DatabaseDebugSessionFactory.StopWaiting(Context);
            DatabaseDebugSession dbSession = Context.DBSession;
            Context.DBSession = null;
            dbSession?.Dispose();
            // The configuration event is set only when a database session existed and
            // configurationDone never came.
            if (dbSession != null && !Context.ConfigurationDone)
            {
                // the database thread may still wait for the configuration: let it see the end
                DatabaseDebugSession._configCompleteEvent.Set();
            }
        }
        #endregion

        #region Requests
        public Response ProcessRequest(InitializeRequest req)
        {
            // A missing arguments object is replaced by defaults, so later reads such as
            // LinesStartAt1 need no null check.
            Context.UICapabilities = req.TypedArguments ?? new InitializeRequestArguments();
            if (!string.IsNullOrEmpty(Context.UICapabilities.locale))
            {
                // A locale the runtime does not know is ignored, and UICulture keeps its value, by
                // default the current UI culture.
                try
                {
                    Context.UICulture = new System.Globalization.CultureInfo(Context.UICapabilities.locale);
                }
                catch (System.Globalization.CultureNotFoundException)
                {
                }
            }
            // The capabilities are kept in the context as well as returned, so other parts of the
            // session can read what was announced.
            Context.DebuggerCapabilities = new DAT.Capabilities()
            {
                supportsConfigurationDoneRequest = true,
                supportsFunctionBreakpoints = true,
                supportsEvaluateForHovers = true,
                exceptionBreakpointFilters = new DAT.ExceptionBreakpointsFilter[]
                {
                    new DAT.ExceptionBreakpointsFilter() { filter = DAExceptionBreakpoint.AllFilter, label = "All exceptions", @default = false },
                    new DAT.ExceptionBreakpointsFilter() { filter = DAExceptionBreakpoint.UncaughtFilter, label = "Unhandled exceptions", @default = false }
                },
                supportsSetVariable = true,
                supportsRestartFrame = false,
                supportsExceptionInfoRequest = true,
                supportsValueFormattingOptions = true,
                supportTerminateDebuggee = true,
                supportsTerminateRequest = true,
                supportsSteppingGranularity = true,
                supportsDelayedStackTraceLoading = true
            };
            return Succeed(new InitializeResponse(req), Context.DebuggerCapabilities);
        }

        /// <summary>
        /// The initialized event is queued while _processingRequest is still set, so it goes out
        /// right after the initialize response.
        /// </summary>
        public void PostProcessRequest(InitializeRequest req)
        {
            SendEvent(new InitializedEvent());
        }

        public Response ProcessRequest(LaunchRequest req)
        {
            // Launch and attach differ only in the arguments the initializer is built from and the
            // response type. Both just prepare for an incoming database connection.
            return StartListening(req, () => new DatabaseDebuggingSessionInitializer(req), new LaunchResponse(req));
        }

        public void PostProcessRequest(LaunchRequest req)
        {
            SendListenerEvent();
        }

        public Response ProcessRequest(AttachRequest req)
        {
            return StartListening(req, () => new DatabaseDebuggingSessionInitializer(req), new AttachResponse(req));
        }

        public void PostProcessRequest(AttachRequest req)
        {
            SendListenerEvent();
        }

        /// <summary>
        /// Registers the context with the factory before creating the initializer. A database that
        /// connects in that gap finds no initializer, and the factory closes its socket. If the
        /// initializer throws, the registration is undone and Dispatch turns the exception into a
        /// failed response.
        /// </summary>
        private Response StartListening(Request req, Func<DatabaseDebuggingSessionInitializer> createInitializer, Response response)
        {
            DatabaseDebugSessionFactory.WaitForDatabase(Context);
            try
            {
                Context.Initializer = createInitializer();
            }
            catch (Exception)
            {
                DatabaseDebugSessionFactory.StopWaiting(Context);
                throw;
            }
            return Succeed(response);
        }

        /// <summary>
        /// The client learns where the database has to connect (DBMS_DEBUG_JDWP.CONNECT_TCP)
        /// </summary>
        private void SendListenerEvent()
        {
            // Null when launch or attach failed, in which case no listener event is sent.
            DatabaseDebuggingSessionInitializer initializer = Context.Initializer;
            if (initializer != null)
            {
                // Tells the client the host and port the database has to connect to.
                SendEvent(new CalvaVoEvent(new JDWPListenerEventBody(initializer._hostAddress, initializer._connectedPort)));
            }
        }

        public Response ProcessRequest(ConfigurationDoneRequest req)
        {
            // The flag is set before the database is checked. If the VM is already up, NotifyReady
            // is called here; otherwise OnVMStarted calls it when the VM starts.
            Context.ConfigurationDone = true;
            DatabaseDebugSession dbSession = Context.DBSession;
            if (dbSession != null && dbSession.VirtualMachine != null)
            {
                dbSession.NotifyReady();
            }
            return Succeed(new ConfigurationDoneResponse(req));
        }

        public void PostProcessRequest(ConfigurationDoneRequest req) { }

        public Response ProcessRequest(SetBreakpointsRequest req)
        {
            // Answers with the breakpoints the breakpoint manager returns for this source.
            DAT.Breakpoint[] breakpoints = Context.BPManager.SetBreakpoints(req.TypedArguments.source, req.TypedArguments.breakpoints);
            return Succeed(new SetBreakpointsResponse(req), new SetBreakpointsResponseBody() { breakpoints = breakpoints });
        }

        public void PostProcessRequest(SetBreakpointsRequest req) { }

        public Response ProcessRequest(SetFunctionBreakpointsRequest req)
        {
            DAT.Breakpoint[] breakpoints = Context.BPManager.SetFunctionBreakpoints(req.TypedArguments.breakpoints);
            return Succeed(new SetFunctionBreakpointsResponse(req), new SetFunctionBreakpointsResponseBody() { breakpoints = breakpoints });
        }

        public void PostProcessRequest(SetFunctionBreakpointsRequest req) { }

        public Response ProcessRequest(SetExceptionBreakpointsRequest req)
        {
            DAT.Breakpoint[] breakpoints = Context.BPManager.SetExceptionBreakpoints(req.TypedArguments.filters);
            return Succeed(new SetExceptionBreakpointsResponse(req), new SetExceptionBreakpointsResponseBody() { breakpoints = breakpoints });
        }

        public void PostProcessRequest(SetExceptionBreakpointsRequest req) { }

        public Response ProcessRequest(ExceptionInfoRequest req)
        {
            // A null info means no exception is recorded. That case is answered as a failure that
            // is not flagged for the user.
            ExceptionInfoResponseBody info = DBSession.GetLastExceptionInfo();
            if (info == null)
            {
                return CreateErrorResponse(req, (int)ErrorCodes.RequestFailed, "No exception was raised", null, false, false);
            }
            return Succeed(new ExceptionInfoResponse(req), info);
        }

        public void PostProcessRequest(ExceptionInfoRequest req) { }

        public Response ProcessRequest(ThreadsRequest req)
        {
            DatabaseDebugSession dbSession = Context.DBSession;
            // Without a connected VM the answer is an empty thread list rather than the exception
            // that DBSession would throw.
            DAT.Thread[] threads = (dbSession != null && dbSession.VirtualMachine != null) ? dbSession.GetThreads() : new DAT.Thread[0];
            return Succeed(new ThreadsResponse(req), new ThreadsResponseBody() { threads = threads });
        }

        public void PostProcessRequest(ThreadsRequest req) { }

        public Response ProcessRequest(StackTraceRequest req)
        {
            DAT.StackFrame[] frames = DBSession.GetStackFrames();
            // Pages the frames. With 10 frames, startFrame 3 and levels 4, start is 3 and levels
            // is min(4, 7) = 4, so frames 3 to 6 are sent with totalFrames 10. A negative
            // startFrame becomes 0, and one past the end becomes 10, giving an empty page.
            int start = Math.Min(Math.Max(0, req.TypedArguments.startFrame ?? 0), frames.Length);
            // A missing, zero or negative levels value means all frames from start on. With 10
            // frames and start 3, that is 7 frames.
            int levels = (req.TypedArguments.levels ?? 0) > 0 ? Math.Min(req.TypedArguments.levels.Value, frames.Length - start) : frames.Length - start;
            DAT.StackFrame[] page = new DAT.StackFrame[levels];
            Array.Copy(frames, start, page, 0, levels);
            return Succeed(new StackTraceResponse(req), new StackTraceResponseBody() { stackFrames = page, totalFrames = frames.Length });
        }

        public void PostProcessRequest(StackTraceRequest req) { }

        public Response ProcessRequest(ScopesRequest req)
        {
            // A null result means the frame id is unknown to the database session.
            DAT.Scope[] scopes = DBSession.GetScopes(req.TypedArguments.frameId);
            if (scopes == null)
            {
                return CreateErrorResponse(req, (int)ErrorCodes.RequestFailed, $"No frame {req.TypedArguments.frameId}", null, false, false);
            }
            return Succeed(new ScopesResponse(req), new ScopesResponseBody() { scopes = scopes });
        }

        public void PostProcessRequest(ScopesRequest req) { }

        public Response ProcessRequest(VariablesRequest req)
        {
            DAT.Variable[] variables = DBSession.GetVariables(req.TypedArguments);
            if (variables == null)
            {
                return CreateErrorResponse(req, (int)ErrorCodes.RequestFailed, $"No variables for reference {req.TypedArguments.variablesReference}", null, false, false);
            }
            return Succeed(new VariablesResponse(req), new VariablesResponseBody() { variables = variables });
        }

        public void PostProcessRequest(VariablesRequest req) { }

        public Response ProcessRequest(SetVariableRequest req)
        {
            SetVariableRequestArguments args = req.TypedArguments;
            // The reference selects a variables container, and the variable is found in it by
            // name. An unknown reference, an unknown name or a value SetValue refuses all give an
            // error flagged for the user.
            DAVariablesContainer container = DBSession.GetVariablesContainer(args.variablesReference);
            DAValue value = container?.FindChild(args.name);
            if (value == null || !value.SetValue(args.value))
            {
                return CreateErrorResponse(req, (int)ErrorCodes.RequestFailed, $"Could not set '{args.name}' to {args.value}", null, true, false);
            }
            // The reply is rebuilt from the changed value. A hex flag in the request's format
            // takes precedence over the session's toggle.
            DAT.Variable variable = container.CreateVariable(value, DBSession.VariablesReferencesContainer, args.format?.hex ?? Context.HexFormatting);
            return Succeed(new SetVariableResponse(req), new SetVariableResponseBody()
            {
                value = variable.value,
                type = variable.type,
                variablesReference = variable.variablesReference,
                namedVariables = variable.namedVariables,
                indexedVariables = variable.indexedVariables
            });
        }

        public void PostProcessRequest(SetVariableRequest req) { }

        public Response ProcessRequest(EvaluateRequest req)
        {
            // Without a frameId the expression runs in the top stack frame. That frame's id is
            // written into the request's own arguments before they are passed on. No top frame
            // means the program is not stopped.
            if (!req.TypedArguments.frameId.HasValue)
            {
                req.TypedArguments.frameId = DBSession.GetTopStackFrame()?.ReferenceID;
                if (!req.TypedArguments.frameId.HasValue)
                {
                    return CreateErrorResponse(req, (int)ErrorCodes.RequestFailed, "The program is not stopped", null, false, false);
                }
            }
            // EvaluateExpression builds the whole response itself, success or failure.
            return DBSession.EvaluateExpression(req);
        }

        public void PostProcessRequest(EvaluateRequest req) { }

        public Response ProcessRequest(ContinueRequest req)
        {
            DatabaseDebugSession dbSession = DBSession;
            // A continue that fails still succeeds when the run has just ended, because the
            // terminated event follows. Only a live VM that did not resume gives an error.
            if (!dbSession.Continue() && !HasEnded(dbSession))
            {
                return CreateErrorResponse(req, (int)ErrorCodes.RequestFailed, "The database did not resume", null, false, false);
            }
            return Succeed(new ContinueResponse(req), new ContinueResponseBody() { allThreadsContinued = true });
        }

        public void PostProcessRequest(ContinueRequest req) { }

        public Response ProcessRequest(NextRequest req)
        {
            // Next, step in and step out map to the JDWP step depths OVER, INTO and OUT. The
            // client's granularity is passed through unchanged.
            return Step(req, req.TypedArguments.granularity, ODT.JDWP.JDWPStepDepth.OVER, new NextResponse(req));
        }

        public void PostProcessRequest(NextRequest req) { }

        public Response ProcessRequest(StepInRequest req)
        {
            return Step(req, req.TypedArguments.granularity, ODT.JDWP.JDWPStepDepth.INTO, new StepInResponse(req));
        }

        public void PostProcessRequest(StepInRequest req) { }

        public Response ProcessRequest(StepOutRequest req)
        {
            return Step(req, req.TypedArguments.granularity, ODT.JDWP.JDWPStepDepth.OUT, new StepOutResponse(req));
        }

        public void PostProcessRequest(StepOutRequest req) { }

        private Response Step(Request req, DAT.SteppingGranularity? granularity, ODT.JDWP.JDWPStepDepth depth, Response response)
        {
            DatabaseDebugSession dbSession = DBSession;
            if (!dbSession.Step(granularity, depth) && !HasEnded(dbSession))
            {
                return CreateErrorResponse(req, (int)ErrorCodes.RequestFailed, "The database did not step", null, false, false);
            }
            return Succeed(response);
        }

        /// <summary>
        /// The run ended while the command was on its way (the terminated event follows)
        /// </summary>
        private static bool HasEnded(DatabaseDebugSession dbSession)
        {
            // The run counts as ended when the VM is gone or its cancellation token has been
            // cancelled.
            ODT.JDWP.JDWPVirtualMachine vm = dbSession.VirtualMachine;
            return vm == null || vm.CancellationToken.IsCancellationRequested;
        }

        public Response ProcessRequest(PauseRequest req)
        {
            // Pause has no ended-run exception, unlike continue and step: any false result is an
            // error.
            if (!DBSession.Pause())
            {
                return CreateErrorResponse(req, (int)ErrorCodes.RequestFailed, "The database did not pause", null, false, false);
            }
            return Succeed(new PauseResponse(req));
        }

        public void PostProcessRequest(PauseRequest req)
        {
            // The stopped event is sent after the pause response. Stack information is cleared
            // before the event goes out. A VM that is gone by then gets no event.
            DatabaseDebugSession dbSession = Context.DBSession;
            if (dbSession?.VirtualMachine != null)
            {
                dbSession.ClearStackInformation();
                SendEvent(new StoppedEvent(new StoppedEventBody() { reason = "pause", threadId = dbSession.VirtualMachine.ID, allThreadsStopped = true }));
            }
        }

        public Response ProcessRequest(RestartFrameRequest req)
        {
            // A frame the database cannot pop gives an error flagged for the user.
            if (!DBSession.PopFrame(req.TypedArguments.frameId))
            {
                return CreateErrorResponse(req, (int)ErrorCodes.RequestFailed, $"Could not restart frame {req.TypedArguments.frameId}", null, true, false);
            }
            return Succeed(new RestartFrameResponse(req));
        }

        public void PostProcessRequest(RestartFrameRequest req)
        {
            DatabaseDebugSession dbSession = Context.DBSession;
            if (dbSession?.VirtualMachine != null)
            {
                dbSession.ClearStackInformation();
                SendEvent(new StoppedEvent(new StoppedEventBody() { reason = "restart", threadId = dbSession.VirtualMachine.ID, allThreadsStopped = true }));
            }
        }

        public Response ProcessRequest(SourceRequest req)
        {
            // The reference comes from the source object when it has one, otherwise from the
            // request's own sourceReference. DASource maps it back to a signature and returns null
            // for a reference it does not know.
            int reference = req.TypedArguments.source?.sourceReference ?? req.TypedArguments.sourceReference;
            string signature = DASource.GetSignature(reference);
            if (signature == null || !DBSession.VirtualMachine.GetSource(signature, out string source))
            {
                return CreateErrorResponse(req, (int)ErrorCodes.RequestFailed, $"No source for reference {reference}", null, false, false);
            }
            // The source text fetched from the VM is labelled as PL/SQL for the client's editor.
            return Succeed(new SourceResponse(req), new SourceResponseBody() { content = source, mimeType = "text/x-plsql" });
        }

        public void PostProcessRequest(SourceRequest req) { }

        public Response ProcessRequest(ToggleFormattingRequest req)
        {
            // Each request flips the session-wide flag. Later variable replies read it unless a
            // request asks for hex formatting itself.
            Context.HexFormatting = !Context.HexFormatting;
            return Succeed(new ToggleFormattingResponse(req));
        }

        public void PostProcessRequest(ToggleFormattingRequest req)
        {
            // Invalidating the variables area after the response makes the client fetch variables
            // again in the new format.
            SendEvent(new InvalidatedEvent(new InvalidatedEventBody() { areas = new string[] { "variables" } }));
        }

        public Response ProcessRequest(CalvaVoRequest req)
        {
            CalvaVoRequestArguments args = req.Arguments;
            // Only the "logging" type is handled. A missing argument object or any other type gets
            // a NotSupported error.
            if (args == null || args.type != "logging")
            {
                return CreateErrorResponse(req, (int)ErrorCodes.NotSupported, $"Unknown calvavo request '{args?.type}'", null, false, false);
            }
            // The client's logging switch and level replace the current logger settings.
            Logger.Settings.UpdateSettings(new LoggingSettings() { Enable = args.loggingEnabled, Level = args.logLevel });
            return Succeed(new CalvaVoResponse(req));
        }

        public void PostProcessRequest(CalvaVoRequest req) { }

        public Response ProcessRequest(TerminateRequest req)
        {
            DatabaseDebugSession dbSession = Context.DBSession;
            // Without a VM nothing on the database side would report an end, so the terminated
            // event is sent directly instead.
            if (dbSession?.VirtualMachine != null)
            {
                // the database session reports its end (thread exited, terminated)
                dbSession.Terminate();
            }
            else
            {
                SendEvent(new TerminatedEvent(new TerminatedEventBody()));
            }
            return Succeed(new TerminateResponse(req));
        }

        public void PostProcessRequest(TerminateRequest req) { }

        public Response ProcessRequest(DisconnectRequest req)
        {
            // Only an explicit terminateDebuggee of true makes the VM exit with code 0. Null or
            // false leaves the run alone and only detaches.
            if (req.TypedArguments?.terminateDebuggee == true)
            {
                // the database ends the run
                Context.DBSession?.VirtualMachine?.Exit(0);
            }
            EndDatabaseSession();
            return Succeed(new DisconnectResponse(req));
        }

        public void PostProcessRequest(DisconnectRequest req)
        {
            // Set after the response has been written, so Start stops reading after this message
            // and then calls EndDatabaseSession again.
            _stopped = true;
        }

        // Requests the PL/SQL debugger has no logic for (the capabilities say so)
        public Response ProcessRequest(BreakpointLocationsRequest req) { return NotSupported(req); }
        public void PostProcessRequest(BreakpointLocationsRequest req) { }
        public Response ProcessRequest(CompletionsRequest req) { return NotSupported(req); }
        public void PostProcessRequest(CompletionsRequest req) { }
        public Response ProcessRequest(DataBreakpointInfoRequest req) { return NotSupported(req); }
        public void PostProcessRequest(DataBreakpointInfoRequest req) { }
        public Response ProcessRequest(DisassembleRequest req) { return NotSupported(req); }
        public void PostProcessRequest(DisassembleRequest req) { }
        public Response ProcessRequest(GotoRequest req) { return NotSupported(req); }
        public void PostProcessRequest(GotoRequest req) { }
        public Response ProcessRequest(GotoTargetsRequest req) { return NotSupported(req); }
        public void PostProcessRequest(GotoTargetsRequest req) { }
        public Response ProcessRequest(LoadedSourcesRequest req) { return NotSupported(req); }
        public void PostProcessRequest(LoadedSourcesRequest req) { }
        public Response ProcessRequest(ModulesRequest req) { return NotSupported(req); }
        public void PostProcessRequest(ModulesRequest req) { }
        public Response ProcessRequest(ReadMemoryRequest req) { return NotSupported(req); }
        public void PostProcessRequest(ReadMemoryRequest req) { }
        public Response ProcessRequest(RestartRequest req) { return NotSupported(req); }
        public void PostProcessRequest(RestartRequest req) { }
        public Response ProcessRequest(ReverseContinueRequest req) { return NotSupported(req); }
        public void PostProcessRequest(ReverseContinueRequest req) { }
        public Response ProcessRequest(SetDataBreakpointsRequest req) { return NotSupported(req); }
        public void PostProcessRequest(SetDataBreakpointsRequest req) { }
        public Response ProcessRequest(SetExpressionRequest req) { return NotSupported(req); }
        public void PostProcessRequest(SetExpressionRequest req) { }
        public Response ProcessRequest(SetInstructionBreakpointsRequest req) { return NotSupported(req); }
        public void PostProcessRequest(SetInstructionBreakpointsRequest req) { }
        public Response ProcessRequest(StepBackRequest req) { return NotSupported(req); }
        public void PostProcessRequest(StepBackRequest req) { }
        public Response ProcessRequest(StepInTargetsRequest req) { return NotSupported(req); }
        public void PostProcessRequest(StepInTargetsRequest req) { }
        public Response ProcessRequest(TerminateThreadsRequest req) { return NotSupported(req); }
        public void PostProcessRequest(TerminateThreadsRequest req) { }
        #endregion

        /// <summary>
        /// DebugServer's using block disposes the session once Start returns. This way the database
        /// side is also ended when Start is left by an exception.
        /// </summary>
        public void Dispose()
        {
            EndDatabaseSession();
        }
    }
}

namespace QuaveVel.Errors
{
    /// <summary>
    /// Ids of the error messages of the error responses
    /// </summary>
    internal enum ErrorCodes
    {
        /// <summary>
        /// These values go into the id of the DAT.Message in failed responses. NotSupported marks
        /// requests answered without logic, RequestFailed marks handler failures and thrown
        /// exceptions, and UnknownRequest marks commands the request factory cannot build.
        /// </summary>
        NotSupported = 1001,
        RequestFailed = 1002,
        UnknownRequest = 1003
    }
}
