/*
 * Drives one debug-wire connection to a target VM. Commands go onto a queue, and replies and
 * events come back through AddToReplyQueue and AddToEventQueue. ExecuteCommand pairs each command
 * with one reply under a lock. Start must run first: it launches the connector's send and receive
 * threads on the socket, then reads ID sizes, version and capabilities in that order, because
 * later reads size their IDs from those properties. Types resolved by ID are cached in two maps,
 * one by ID and one by signature, which the Get*FromID and RemoveType methods keep in step.
 * Terminate cancels the shared token and so unblocks any command still waiting.
 */
using QuaveVel.Common;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Threading;

namespace VelreNia.JDWP
{
    /// <summary>
    /// Each instance owns its own queues, type caches and cancellation source; only the ID counter
    /// is shared between instances.
    /// </summary>
    public class JDWPVirtualMachine
    {
        /// <summary>
        /// Counter shared by all instances; the constructor pre-increments it, so the first
        /// instance gets ID 1 and the next gets 2.
        /// </summary>
        private static int s_id;
        private int m_id;
        private JDWPEventRequestManager m_eventRequestManager;
        /// <summary>
        /// Filled by Start's IDSizes, Version and capabilities queries; the ID sizes stored here
        /// decide how many bytes later reads take for object, reference-type and thread IDs.
        /// </summary>
        private JDWPVirtualMachinePropsNew m_jdwpVMProps;
        /// <summary>
        /// Assigned only in Start, so Terminate relies on Start having been called before it.
        /// </summary>
        private JDWPDBConnector m_dbConnector;
        /// <summary>
        /// Outgoing commands added by ExecuteCommand; nothing in this class takes from it.
        /// </summary>
        private BlockingCollection<JDWPCommand> m_jdwpCommandsQueue;
        /// <summary>
        /// Parsed replies added by AddToReplyQueue and taken by ExecuteCommand, one per command.
        /// </summary>
        private BlockingCollection<JDWPReply> m_jdwpRepliesQueue;
        /// <summary>
        /// Parsed events from AddToEventQueue and AddVMDeathToEventQueue; this class only adds to
        /// it and exposes it through JDWPEventsQueue.
        /// </summary>
        private BlockingCollection<JDWPEvent> m_jdwpEventsQueue;
        /// <summary>
        /// Cache of resolved types keyed by their ID bytes, filled by the Get*FromID methods and
        /// emptied entry by entry through RemoveType.
        /// </summary>
        private Dictionary<byte[], JDWPType> m_mapTypeIDtoType;
        /// <summary>
        /// Second index over the same types, keyed by signature; an entry is added only when the
        /// type's signature is non-empty.
        /// </summary>
        private Dictionary<string, JDWPType> m_mapSignaturetoType;
        /// <summary>
        /// Set at the end of Start from the VM version string; a value of -1 from
        /// JDWPUtils.GetDBVersion makes Start fail.
        /// </summary>
        private int m_dbVersion;
        /// <summary>
        /// Cancelled by Terminate; its token is passed to the connector and also ends
        /// ExecuteCommand's wait for a reply.
        /// </summary>
        private CancellationTokenSource m_cancellationTokenSource;
        /// <summary>
        /// Serializes ExecuteCommand only; the two type maps are not guarded by it.
        /// </summary>
        private object m_objLock;

        internal int ID => m_id;

        internal System.Threading.CancellationToken CancellationToken => m_cancellationTokenSource.Token;

        internal int DBVersion => m_dbVersion;

        internal BlockingCollection<JDWPCommand> JDWPCommandsQueue => m_jdwpCommandsQueue;
        internal BlockingCollection<JDWPReply> JDWPRepliesQueue => m_jdwpRepliesQueue;

        internal BlockingCollection<JDWPEvent> JDWPEventsQueue => m_jdwpEventsQueue;

        internal JDWPVirtualMachinePropsNew VMProperties => m_jdwpVMProps;

        internal JDWPEventRequestManager EventRequestManager => m_eventRequestManager;

        /// <summary>
        /// Only allocates state; no connection exists until Start. Each instance takes the next
        /// value of the shared counter as its ID.
        /// </summary>
        internal JDWPVirtualMachine()
        {
            m_cancellationTokenSource = new CancellationTokenSource();
            m_jdwpCommandsQueue = new BlockingCollection<JDWPCommand>();
            m_jdwpRepliesQueue = new BlockingCollection<JDWPReply>();
            m_jdwpEventsQueue = new BlockingCollection<JDWPEvent>();
            m_jdwpVMProps = new JDWPVirtualMachinePropsNew();
            // The default of 4 bytes is used for object IDs until GetVMIDSizes reads the real size
            // in Start.
            m_jdwpVMProps.ObjectIDSize = 4;
            m_eventRequestManager = new JDWPEventRequestManager(this);
            m_mapTypeIDtoType = new Dictionary<byte[], JDWPType>();
            m_mapSignaturetoType = new Dictionary<string, JDWPType>();

            m_objLock = new object();

            m_id = ++s_id;
        }

        /// <summary>
        /// Returns true only when every handshake step succeeds: ID sizes, version, capabilities
        /// and a recognized DB version. Each step needs the one before it, which the nesting
        /// enforces. A failure stops the chain but leaves the connector started.
        /// </summary>
        internal bool Start(Socket connectedSocket)
        {
            bool bRet = false;

            m_dbConnector = new JDWPDBConnector(m_cancellationTokenSource.Token, connectedSocket);
            // Started before any query, because ExecuteCommand blocks until a reply reaches the
            // replies queue.
            m_dbConnector.StartSendReceiveThreads(this);

            if (GetVMIDSizes())
            {
                if (GetVMVersion())
                {
                    // CapabilitiesNew exists from JDWP 1.4 on. For example, version 1.4 or 2.0
                    // takes the new query, while 1.3 takes the older seven-flag one.
                    if (m_jdwpVMProps.MajorJDWPversion > 1 ||
                        (m_jdwpVMProps.MajorJDWPversion == 1 && m_jdwpVMProps.MinorJDWPversion >= 4))
                        bRet = GetVMCapabilitiesNew();
                    else
                        bRet = GetVMCapabilities();

                    // Runs only after a successful capabilities query; a version string that
                    // GetDBVersion cannot map yields -1 and Start returns false.
                    if (bRet)
                    {
                        m_dbVersion = JDWPUtils.GetDBVersion(m_jdwpVMProps.Version);
                        bRet = m_dbVersion != -1;
                    }
                }
            }

            return bRet;
        }

        internal void Terminate()
        {
            m_cancellationTokenSource.Cancel();
            m_dbConnector.Terminate();
        }

        /// <summary>
        /// Sends one command and waits for its reply; the result is true only when the reply
        /// carries error code 0. A reply with a non-zero code is still handed back in reply so the
        /// caller can inspect it.
        /// </summary>
        internal bool ExecuteCommand(JDWPCommand command, out JDWPReply reply)
        {
            bool bRet = false;
            reply = null;

            // Holding the lock across both Add and Take keeps only one command outstanding at a
            // time, so the next reply taken is matched to this command by order alone.
            lock (m_objLock)
            {
                m_jdwpCommandsQueue.Add(command);

                try
                {
                    // Blocks until a reply arrives or Terminate cancels the token. Cancellation
                    // throws, is caught below, and leaves reply null and the result false.
                    reply = m_jdwpRepliesQueue.Take(m_cancellationTokenSource.Token);
                    // Any reply counts as received, but only error code 0 makes the call succeed.
                    bRet = (reply.ErrorCode == 0);
                }
                catch (OperationCanceledException)
                {

                }
            }

            return bRet;
        }

        /// <summary>
        /// Overload for callers that need only success or failure and not the reply data.
        /// </summary>
        internal bool ExecuteCommand(JDWPCommand command)
        {
            JDWPReply reply;
            return ExecuteCommand(command, out reply);
        }

        /// <summary>
        /// Reads the five ID sizes in the order the reply lays them out. A short reply returns
        /// false and may leave the fields read before it already overwritten.
        /// </summary>
        internal bool GetVMIDSizes()
        {
            bool bRet = false;

            // Sent first, because every later ID read depends on these sizes.
            JDWPCommand command = new JDWPCommand(JDWPCommandSet.VirtualMachine, (byte)JDWPCommandClassVirtualMachine.IDSizes);
            JDWPReply reply;

            if (ExecuteCommand(command, out reply))
            {
                JDWPMessageReader reader = reply.DataReader;

                if (
                    reader.ReadData(out m_jdwpVMProps.FieldIDSize) &&
                    reader.ReadData(out m_jdwpVMProps.MethodIDSize) &&
                    reader.ReadData(out m_jdwpVMProps.ObjectIDSize) &&
                    reader.ReadData(out m_jdwpVMProps.RefTypIDSize) &&
                    reader.ReadData(out m_jdwpVMProps.FrameIDSize)
                )
                {
                    bRet = true;
                }
            }

            return bRet;
        }

        /// <summary>
        /// Reads the description, the JDWP major and minor versions, the VM version string and the
        /// name, in wire order. Start uses the version numbers to choose the capabilities query and
        /// the version string to derive the DB version.
        /// </summary>
        internal bool GetVMVersion()
        {
            bool bRet = false;

            JDWPCommand command = new JDWPCommand(JDWPCommandSet.VirtualMachine, (byte)JDWPCommandClassVirtualMachine.Version);
            JDWPReply reply;

            if (ExecuteCommand(command, out reply))
            {
                JDWPMessageReader reader = reply.DataReader;

                if (
                    reader.ReadData(out m_jdwpVMProps.Description) &&
                    reader.ReadData(out m_jdwpVMProps.MajorJDWPversion) &&
                    reader.ReadData(out m_jdwpVMProps.MinorJDWPversion) &&
                    reader.ReadData(out m_jdwpVMProps.Version) &&
                    reader.ReadData(out m_jdwpVMProps.Name)
                )
                {
                    bRet = true;
                }
            }

            return bRet;
        }

        /// <summary>
        /// Older capabilities query with seven flags read in wire order; flags not in this reply
        /// keep their previous values.
        /// </summary>
        internal bool GetVMCapabilities()
        {
            bool bRet = false;

            JDWPCommand command = new JDWPCommand(JDWPCommandSet.VirtualMachine, (byte)JDWPCommandClassVirtualMachine.Capabilities);
            JDWPReply reply;

            if (ExecuteCommand(command, out reply))
            {
                JDWPMessageReader reader = reply.DataReader;

                if (
                reader.ReadData(out m_jdwpVMProps.CanWatchFieldModification) &&
                reader.ReadData(out m_jdwpVMProps.CanWatchFieldAccess) &&
                reader.ReadData(out m_jdwpVMProps.CanGetBytecodes) &&
                reader.ReadData(out m_jdwpVMProps.CanGetSyntheticAttribute) &&
                reader.ReadData(out m_jdwpVMProps.CanGetOwnedMonitorInfo) &&
                reader.ReadData(out m_jdwpVMProps.CanGetCurrentContendedMonitor) &&
                reader.ReadData(out m_jdwpVMProps.CanGetMonitorInfo)
                )
                {
                    bRet = true;
                }
            }

            return bRet;
        }

        /// <summary>
        /// Reads the longer capability list in reply order. Each ReadData advances the reader, so
        /// the field order must match the wire, and any short read makes the whole call return
        /// false.
        /// </summary>
        internal bool GetVMCapabilitiesNew()
        {
            bool bRet = false;

            JDWPCommand command = new JDWPCommand(JDWPCommandSet.VirtualMachine, (byte)JDWPCommandClassVirtualMachine.CapabilitiesNew);
            JDWPReply reply;

            if (ExecuteCommand(command, out reply))
            {
                JDWPMessageReader reader = reply.DataReader;

                if (
                reader.ReadData(out m_jdwpVMProps.CanWatchFieldModification) &&
                reader.ReadData(out m_jdwpVMProps.CanWatchFieldAccess) &&
                reader.ReadData(out m_jdwpVMProps.CanGetBytecodes) &&
                reader.ReadData(out m_jdwpVMProps.CanGetSyntheticAttribute) &&
                reader.ReadData(out m_jdwpVMProps.CanGetOwnedMonitorInfo) &&
                reader.ReadData(out m_jdwpVMProps.CanGetCurrentContendedMonitor) &&
                reader.ReadData(out m_jdwpVMProps.CanGetMonitorInfo) &&
                reader.ReadData(out m_jdwpVMProps.CanRedefineClasses) &&
                reader.ReadData(out m_jdwpVMProps.CanAddMethod) &&
                reader.ReadData(out m_jdwpVMProps.CanUnrestrictedlyRedefineClasses) &&
                reader.ReadData(out m_jdwpVMProps.CanPopFrames) &&
                reader.ReadData(out m_jdwpVMProps.CanUseInstanceFilters) &&
                reader.ReadData(out m_jdwpVMProps.CanGetSourceDebugExtension) &&
                reader.ReadData(out m_jdwpVMProps.CanRequestVMDeathEvent) &&
                reader.ReadData(out m_jdwpVMProps.CanGetBytecodes) &&
                reader.ReadData(out m_jdwpVMProps.CanSetDefaultStratum) &&
                reader.ReadData(out m_jdwpVMProps.CanGetInstanceInfo) &&
                reader.ReadData(out m_jdwpVMProps.CanRequestMonitorEvents) &&
                reader.ReadData(out m_jdwpVMProps.CanGetMonitorFrameInfo) &&
                reader.ReadData(out m_jdwpVMProps.CanUseSourceNameFilters) &&
                reader.ReadData(out m_jdwpVMProps.CanGetConstantPool) &&
                reader.ReadData(out m_jdwpVMProps.CanForceEarlyReturn)
                )
                {
                    bRet = true;
                }
            }

            return bRet;
        }

        /// <summary>
        /// Parses one reply packet: an 11-byte header made of length, ID, flags and error code,
        /// followed by the payload.
        /// </summary>
        internal void AddToReplyQueue(byte[] packetBytes)
        {
            JDWPMessageReader reader = new JDWPMessageReader(packetBytes);
            int packetLen;
            reader.ReadData(out packetLen);
            int id;
            reader.ReadData(out id);
            byte flags;
            reader.ReadData(out flags);
            short errorCode;
            reader.ReadData(out errorCode);

            // Math.Min keeps the copy inside the buffer when the declared length is larger than
            // the bytes received. For example, packetLen 20 with a 16-byte buffer gives 16 - 11 =
            // 5 payload bytes; a header-only packet gives 0, and data stays null.
            int dataLen = Math.Min(packetLen, packetBytes.Length) - 11;
            byte[] data = null;

            if (dataLen > 0)
            {
                data = new byte[dataLen];
                // The payload starts right after the 11-byte header.
                Array.Copy(packetBytes, 11, data, 0, dataLen);
            }

            JDWPReply reply = new JDWPReply(id, errorCode, data);
            // ExecuteCommand is the consumer waiting on this queue.
            m_jdwpRepliesQueue.Add(reply);
        }

        /// <summary>
        /// Splits one composite event packet into event objects and queues them, holding breakpoint
        /// events back until all other events in the packet are queued.
        /// </summary>
        internal void AddToEventQueue(byte[] packetBytes)
        {
            List<JDWPBreakpointEvent> lstBreakpointEvent = new List<JDWPBreakpointEvent>();
            bool bIsWithStepEvent = false;

            JDWPMessageReader reader = new JDWPMessageReader(packetBytes);
            // Skips the 11-byte command header; what follows is the suspend policy byte, the event
            // count and then each event in turn.
            reader.SkipData(11);

            byte suspendPolicy;
            int events;

            // The suspend policy is read only to advance the reader; it is not used here.
            reader.ReadData(out suspendPolicy);
            reader.ReadData(out events);

            // Each RetrieveInfo consumes its own event's bytes from the shared reader, so events
            // must be parsed strictly in order.
            while (events-- > 0)
            {
                byte eventKind;
                reader.ReadData(out eventKind);
                JDWPEvent evt = null;

                switch ((JDWPEventKind)eventKind)
                {
                    case JDWPEventKind.VM_INIT:
                        // VM_INIT maps to the start event type.
                        evt = new JDWPVMStartEvent(this);
                        break;

                    case JDWPEventKind.SINGLE_STEP:
                        evt = new JDWPStepEvent(this);
                        // Both step and method-entry events set the flag that the delayed
                        // breakpoints receive.
                        bIsWithStepEvent = true;
                        break;

                    case JDWPEventKind.BREAKPOINT:
                        evt = new JDWPBreakpointEvent(this);
                        break;

                    case JDWPEventKind.METHOD_ENTRY:
                        evt = new JDWPMethodEntryEvent(this);
                        bIsWithStepEvent = true;
                        break;

                    case JDWPEventKind.METHOD_EXIT:
                        evt = new JDWPMethodExitEvent(this);
                        break;

                    case JDWPEventKind.THREAD_START:
                        evt = new JDWPThreadStartEvent(this);
                        break;

                    case JDWPEventKind.THREAD_END:
                        evt = new JDWPThreadDeathEvent(this);
                        break;

                    case JDWPEventKind.CLASS_PREPARE:
                        evt = new JDWPClassPrepareEvent(this);
                        break;

                    case JDWPEventKind.CLASS_UNLOAD:
                        evt = new JDWPClassUnloadEvent(this);
                        break;

                    case JDWPEventKind.FIELD_ACCESS:
                        evt = new JDWPFieldAccessEvent(this);
                        break;

                    case JDWPEventKind.FIELD_MODIFICATION:
                        evt = new JDWPFieldModificationEvent(this);
                        break;

                    case JDWPEventKind.EXCEPTION:
                        evt = new JDWPExceptionEvent(this);
                        break;

                    case JDWPEventKind.VM_DEATH:
                        evt = new JDWPVMDeathEvent(this);
                        break;

                    case JDWPEventKind.VM_DISCONNECTED:
                        evt = new JDWPVMDisconnectedEvent(this);
                        break;

                    // Kinds not listed here leave evt null, and nothing is queued for them.
                    default:
                        break;
                }

                // An event whose RetrieveInfo fails is dropped, and the later events in the packet
                // are still tried.
                if (evt != null && evt.RetrieveInfo(ref reader))
                {
                    //Delay added breakpoint event till the step/methodentry event is added since breakpoint event might get processed faster than step event leading to the step request to not process
                    if (eventKind == (byte)JDWPEventKind.BREAKPOINT)
                        lstBreakpointEvent.Add(evt as JDWPBreakpointEvent);
                    else
                        m_jdwpEventsQueue.Add(evt);
                }
            }

            // Example: a packet with BREAKPOINT then SINGLE_STEP queues the step event first, then
            // the breakpoint with IsWithStepEvent true. A packet holding only breakpoints queues
            // them with false.
            foreach (var breakpointEvent in lstBreakpointEvent)
            {
                breakpointEvent.IsWithStepEvent = bIsWithStepEvent;
                m_jdwpEventsQueue.Add(breakpointEvent);
            }
        }

        /// <summary>
        /// Queues a death event that was not built from a packet; RetrieveInfo is never called on
        /// it.
        /// </summary>
        internal void AddVMDeathToEventQueue()
        {
            m_jdwpEventsQueue.Add(new JDWPVMDeathEvent(this));
        }

        /// <summary>
        /// Asks the target VM to exit, writing the exit code as the command's only data.
        /// </summary>
        internal bool Exit(int code)
        {
            using (var logger = new MethodLogger("Exit of VM"))
            {
                JDWPCommand command = new JDWPCommand(JDWPCommandSet.VirtualMachine, (byte)JDWPCommandClassVirtualMachine.Exit);
                command.DataWriter.WriteData(code);
                return ExecuteCommand(command);
            }
        }

        /// <summary>
        /// Suspend and Resume act on the whole VM and send no data; the result only says whether
        /// the reply had error code 0.
        /// </summary>
        internal bool Suspend()
        {
            using (var logger = new MethodLogger("Suspend of VM"))
            {
                JDWPCommand command = new JDWPCommand(JDWPCommandSet.VirtualMachine, (byte)JDWPCommandClassVirtualMachine.Suspend);
                return ExecuteCommand(command);
            }
        }

        /// <summary>
        /// Counterpart of Suspend, with the same command shape and no data.
        /// </summary>
        internal bool Resume()
        {
            using (var logger = new MethodLogger("Resume of VM"))
            {
                JDWPCommand command = new JDWPCommand(JDWPCommandSet.VirtualMachine, (byte)JDWPCommandClassVirtualMachine.Resume);
                return ExecuteCommand(command);
            }
        }

        /// <summary>
        /// Resolves a type ID to a cached or newly built type. REFERENCE, OPAQUETYPE and REFCURSOR
        /// go to GetRefTypeFromID, and every other typeEnum goes to GetPlsqlTypeFromID; both of
        /// these add new types to the caches.
        /// </summary>
        internal bool GetTypeFromID(JDWPTypeEnum typeEnum, JDWPTypeTag typeTag, byte[] typeID, out JDWPType type)
        {
            bool bRet = m_mapTypeIDtoType.TryGetValue(typeID, out type);

            if (!bRet)
            {
                switch (typeEnum)
                {
                    case JDWPTypeEnum.REFERENCE:
                    case JDWPTypeEnum.OPAQUETYPE:
                    case JDWPTypeEnum.REFCURSOR:
                        JDWPRefType refType;
                        if (GetRefTypeFromID(typeTag, typeID, out refType))
                        {
                            type = refType;
                            bRet = true;
                        }
                        break;

                    default:
                        JDWPPlsqlType plsqlType;
                        if (GetPlsqlTypeFromID(typeEnum, typeTag, typeID, out plsqlType))
                        {
                            type = plsqlType;
                            bRet = true;
                        }
                        break;
                }
            }

            return bRet;
        }

        /// <summary>
        /// On a cache miss, builds a class or array type through its Create method, then records it
        /// under its ID and, if it has a signature, under that too. Tags other than CLASS and ARRAY
        /// return false. On a cache hit, true is returned even when the cached entry is not a
        /// JDWPRefType, in which case refType is null.
        /// </summary>
        internal bool GetRefTypeFromID(JDWPTypeTag typeTag, byte[] refTypeID, out JDWPRefType refType)
        {
            refType = null;

            bool bRet = m_mapTypeIDtoType.TryGetValue(refTypeID, out JDWPType type);

            if (bRet)
            {
                refType = type as JDWPRefType;
            }
            else
            {
                switch (typeTag)
                {
                    case JDWPTypeTag.CLASS:
                        JDWPRefClassType refClassType;

                        if (JDWPRefClassType.Create(this, refTypeID, out refClassType))
                        {
                            refType = refClassType;
                            bRet = true;
                        }

                        break;

                    case JDWPTypeTag.ARRAY:
                        JDWPRefArrayType refArrayType;

                        if (JDWPRefArrayType.Create(this, refTypeID, out refArrayType))
                        {
                            refType = refArrayType;
                            bRet = true;
                        }

                        break;
                }

                if (bRet)
                {
                    // Both maps are updated together so that RemoveType can clear the type from
                    // either side.
                    m_mapTypeIDtoType[refTypeID] = refType;

                    if (!string.IsNullOrEmpty(refType?.Signature))
                        m_mapSignaturetoType[refType?.Signature] = refType;
                }
            }

            return bRet;
        }

        /// <summary>
        /// Uses the same caching as the other overload, but builds the type from the signature and
        /// status the caller already has, so no Create call is made; CLASS and ARRAY always succeed
        /// on a miss.
        /// </summary>
        internal bool GetRefTypeFromID(JDWPTypeTag typeTag, byte[] refTypeID, string signature, JDWPClassStatus status, out JDWPRefType refType)
        {
            refType = null;

            bool bRet = m_mapTypeIDtoType.TryGetValue(refTypeID, out JDWPType type);

            if (bRet)
            {
                refType = type as JDWPRefType;
            }
            else
            {
                switch (typeTag)
                {
                    case JDWPTypeTag.CLASS:
                        // Built directly from the caller's data, with no round trip to the VM.
                        refType = new JDWPRefClassType(this, refTypeID, signature, status);
                        bRet = true;
                        break;

                    case JDWPTypeTag.ARRAY:
                        refType = new JDWPRefArrayType(this, refTypeID, signature, status);
                        bRet = true;
                        break;
                }

                if (bRet)
                {
                    m_mapTypeIDtoType[refTypeID] = refType;

                    if (!string.IsNullOrEmpty(refType?.Signature))
                        m_mapSignaturetoType[refType?.Signature] = refType;
                }
            }

            return bRet;
        }

        /// <summary>
        /// Asks the VM for an object's reference type. On failure typeTag stays CLASS and refTypeID
        /// stays null, so callers must check the result before using them.
        /// </summary>
        internal bool GetRefTypeFromObjectID(byte[] objectID, out JDWPTypeTag typeTag, out byte[] refTypeID)
        {
            refTypeID = null;
            typeTag = JDWPTypeTag.CLASS;
            bool bRet = false;

            JDWPCommand command = new JDWPCommand(JDWPCommandSet.ObjectReference, (byte)JDWPCommandClassObjectReference.ReferenceType);
            command.DataWriter.WriteData(objectID);

            JDWPReply reply;
            if (ExecuteCommand(command, out reply))
            {
                JDWPMessageReader reader = reply.DataReader;

                // The length of the type ID comes from RefTypIDSize, which Start's IDSizes query
                // sets.
                if (reader.ReadData(out typeTag) && reader.ReadData(out refTypeID, VMProperties.RefTypIDSize))
                {
                    bRet = true;
                }
            }

            return bRet;
        }

        /// <summary>
        /// Builds the JDWPPlsql* type that matches typeEnum and caches it the same way as the
        /// reference-type path; a typeEnum with no case returns false.
        /// </summary>
        internal bool GetPlsqlTypeFromID(JDWPTypeEnum typeEnum, JDWPTypeTag typeTag, byte[] typeID, out JDWPPlsqlType plsqlType)
        {
            plsqlType = null;

            bool bRet = m_mapTypeIDtoType.TryGetValue(typeID, out JDWPType type);

            if (bRet)
            {
                plsqlType = type as JDWPPlsqlType;
            }
            else
            {
                switch (typeEnum)
                {
                    case JDWPTypeEnum.NUMBER:
                        JDWPPlsqlNumberType numberType;
                        // Every case passes PREPARED as the class status.
                        if (JDWPPlsqlNumberType.Create(this, typeTag, typeID, JDWPClassStatus.PREPARED, out numberType))
                        {
                            plsqlType = numberType;
                            bRet = true;
                        }
                        break;

                    case JDWPTypeEnum.VARCHAR2:
                        JDWPPlsqlVarchar2Type varChar2Type;
                        if (JDWPPlsqlVarchar2Type.Create(this, typeTag, typeID, JDWPClassStatus.PREPARED, out varChar2Type))
                        {
                            plsqlType = varChar2Type;
                            bRet = true;
                        }
                        break;

                    case JDWPTypeEnum.NVARCHAR2:
                        JDWPPlsqlNVarchar2Type nvarChar2Type;
                        if (JDWPPlsqlNVarchar2Type.Create(this, typeTag, typeID, JDWPClassStatus.PREPARED, out nvarChar2Type))
                        {
                            plsqlType = nvarChar2Type;
                            bRet = true;
                        }
                        break;

                    case JDWPTypeEnum.CHAR:
                        JDWPPlsqlCharType charType;
                        if (JDWPPlsqlCharType.Create(this, typeTag, typeID, JDWPClassStatus.PREPARED, out charType))
                        {
                            plsqlType = charType;
                            bRet = true;
                        }
                        break;

                    case JDWPTypeEnum.NCHAR:
                        JDWPPlsqlNCharType ncharType;
                        if (JDWPPlsqlNCharType.Create(this, typeTag, typeID, JDWPClassStatus.PREPARED, out ncharType))
                        {
                            plsqlType = ncharType;
                            bRet = true;
                        }
                        break;

                    case JDWPTypeEnum.BOOLEAN:
                        JDWPPlsqlBooleanType boolType;
                        if (JDWPPlsqlBooleanType.Create(this, typeTag, typeID, JDWPClassStatus.PREPARED, out boolType))
                        {
                            plsqlType = boolType;
                            bRet = true;
                        }
                        break;

                    case JDWPTypeEnum.FLOAT:
                        JDWPPlsqlFloatType floatType;
                        if (JDWPPlsqlFloatType.Create(this, typeTag, typeID, JDWPClassStatus.PREPARED, out floatType))
                        {
                            plsqlType = floatType;
                            bRet = true;
                        }
                        break;

                    case JDWPTypeEnum.BINARY_FLOAT:
                        JDWPPlsqlBinaryFloatType binaryFloatType;
                        if (JDWPPlsqlBinaryFloatType.Create(this, typeTag, typeID, JDWPClassStatus.PREPARED, out binaryFloatType))
                        {
                            plsqlType = binaryFloatType;
                            bRet = true;
                        }
                        break;

                    case JDWPTypeEnum.BINARY_DOUBLE:
                        JDWPPlsqlBinaryDoubleType binaryDoubleType;
                        if (JDWPPlsqlBinaryDoubleType.Create(this, typeTag, typeID, JDWPClassStatus.PREPARED, out binaryDoubleType))
                        {
                            plsqlType = binaryDoubleType;
                            bRet = true;
                        }
                        break;

                    case JDWPTypeEnum.ROWID:
                        JDWPPlsqlRowidType rowidType;
                        if (JDWPPlsqlRowidType.Create(this, typeTag, typeID, JDWPClassStatus.PREPARED, out rowidType))
                        {
                            plsqlType = rowidType;
                            bRet = true;
                        }
                        break;

                    case JDWPTypeEnum.UROWID:
                        JDWPPlsqlURowidType urowidType;
                        if (JDWPPlsqlURowidType.Create(this, typeTag, typeID, JDWPClassStatus.PREPARED, out urowidType))
                        {
                            plsqlType = urowidType;
                            bRet = true;
                        }
                        break;

                    case JDWPTypeEnum.PLSINTEGER:
                        JDWPPlsqlPlsIntegerType plsIntegerType;
                        if (JDWPPlsqlPlsIntegerType.Create(this, typeTag, typeID, JDWPClassStatus.PREPARED, out plsIntegerType))
                        {
                            plsqlType = plsIntegerType;
                            bRet = true;
                        }
                        break;

                    case JDWPTypeEnum.TIMESTAMP:
                        JDWPPlsqlTimeStampType timestampType;
                        if (JDWPPlsqlTimeStampType.Create(this, typeTag, typeID, JDWPClassStatus.PREPARED, out timestampType))
                        {
                            plsqlType = timestampType;
                            bRet = true;
                        }
                        break;

                    case JDWPTypeEnum.TIMESTAMPTZ:
                        JDWPPlsqlTimeStampTZType timestampTZType;
                        if (JDWPPlsqlTimeStampTZType.Create(this, typeTag, typeID, JDWPClassStatus.PREPARED, out timestampTZType))
                        {
                            plsqlType = timestampTZType;
                            bRet = true;
                        }
                        break;

                    case JDWPTypeEnum.TIMESTAMPLTZ:
                        JDWPPlsqlTimeStampLTZType timestampLTZType;
                        if (JDWPPlsqlTimeStampLTZType.Create(this, typeTag, typeID, JDWPClassStatus.PREPARED, out timestampLTZType))
                        {
                            plsqlType = timestampLTZType;
                            bRet = true;
                        }
                        break;

                    case JDWPTypeEnum.INTERVALYM:
                        JDWPPlsqlIntervalYMType intervalYMType;
                        if (JDWPPlsqlIntervalYMType.Create(this, typeTag, typeID, JDWPClassStatus.PREPARED, out intervalYMType))
                        {
                            plsqlType = intervalYMType;
                            bRet = true;
                        }
                        break;

                    case JDWPTypeEnum.INTERVALDS:
                        JDWPPlsqlIntervalDSType intervalDSType;
                        if (JDWPPlsqlIntervalDSType.Create(this, typeTag, typeID, JDWPClassStatus.PREPARED, out intervalDSType))
                        {
                            plsqlType = intervalDSType;
                            bRet = true;
                        }
                        break;

                    case JDWPTypeEnum.DATE:
                        JDWPPlsqlDateType dateType;
                        if (JDWPPlsqlDateType.Create(this, typeTag, typeID, JDWPClassStatus.PREPARED, out dateType))
                        {
                            plsqlType = dateType;
                            bRet = true;
                        }
                        break;

                    case JDWPTypeEnum.MLSLABEL:
                        JDWPPlsqlMLSLabelType mlslabelType;
                        if (JDWPPlsqlMLSLabelType.Create(this, typeTag, typeID, JDWPClassStatus.PREPARED, out mlslabelType))
                        {
                            plsqlType = mlslabelType;
                            bRet = true;
                        }
                        break;

                    case JDWPTypeEnum.RAW:
                        JDWPPlsqlRawType rawType;
                        if (JDWPPlsqlRawType.Create(this, typeTag, typeID, JDWPClassStatus.PREPARED, out rawType))
                        {
                            plsqlType = rawType;
                            bRet = true;
                        }
                        break;

                    case JDWPTypeEnum.LONG:
                        JDWPPlsqlLongType longType;
                        if (JDWPPlsqlLongType.Create(this, typeTag, typeID, JDWPClassStatus.PREPARED, out longType))
                        {
                            plsqlType = longType;
                            bRet = true;
                        }
                        break;

                    case JDWPTypeEnum.LONGRAW:
                        JDWPPlsqlLongRawType longRawType;
                        if (JDWPPlsqlLongRawType.Create(this, typeTag, typeID, JDWPClassStatus.PREPARED, out longRawType))
                        {
                            plsqlType = longRawType;
                            bRet = true;
                        }
                        break;

                    case JDWPTypeEnum.BLOB:
                        JDWPPlsqlBlobType blobType;
                        if (JDWPPlsqlBlobType.Create(this, typeTag, typeID, JDWPClassStatus.PREPARED, out blobType))
                        {
                            plsqlType = blobType;
                            bRet = true;
                        }
                        break;

                    case JDWPTypeEnum.CLOB:
                        JDWPPlsqlClobType clobType;
                        if (JDWPPlsqlClobType.Create(this, typeTag, typeID, JDWPClassStatus.PREPARED, out clobType))
                        {
                            plsqlType = clobType;
                            bRet = true;
                        }
                        break;

                    case JDWPTypeEnum.NCLOB:
                        JDWPPlsqlNClobType nclobType;
                        if (JDWPPlsqlNClobType.Create(this, typeTag, typeID, JDWPClassStatus.PREPARED, out nclobType))
                        {
                            plsqlType = nclobType;
                            bRet = true;
                        }
                        break;

                    case JDWPTypeEnum.BFILE:
                        JDWPPlsqlBFileType bfileType;
                        if (JDWPPlsqlBFileType.Create(this, typeTag, typeID, JDWPClassStatus.PREPARED, out bfileType))
                        {
                            plsqlType = bfileType;
                            bRet = true;
                        }
                        break;

                    default:
                        break;
                }

                if (bRet)
                {
                    m_mapTypeIDtoType[typeID] = plsqlType;

                    // A type with no signature can be reached only by its ID.
                    if (!string.IsNullOrEmpty(plsqlType?.Signature))
                        m_mapSignaturetoType[plsqlType?.Signature] = plsqlType;
                }
            }

            return bRet;
        }

        /// <summary>
        /// Lists all VM threads as JDWPThread wrappers. True means the command succeeded, even with
        /// zero threads, in which case threads stays null.
        /// </summary>
        internal bool GetThreads(out List<JDWPThread> threads)
        {
            threads = null;

            JDWPCommand command = new JDWPCommand(JDWPCommandSet.VirtualMachine, (byte)JDWPCommandClassVirtualMachine.AllThreads);
            JDWPReply reply;

            if (ExecuteCommand(command, out reply))
            {
                JDWPMessageReader reader = reply.DataReader;

                int numThreads;
                reader.ReadData(out numThreads);

                if (numThreads > 0)
                {
                    // Capacity is taken from the reported count, but the list may end up shorter.
                    threads = new List<JDWPThread>(numThreads);

                    for (int i = 0; i < numThreads; i++)
                    {
                        byte[] threadID;

                        // A short read ends the loop early. For example, a count of 3 with only
                        // two complete IDs yields a two-item list and still returns true.
                        if (!reader.ReadData(out threadID, VMProperties.ObjectIDSize))
                            break;

                        JDWPThread helperThread = new JDWPThread(this, threadID);
                        threads.Add(helperThread);
                    }
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Looks up a class by signature and resolves only the first match; zero matches return
        /// false.
        /// </summary>
        internal bool GetTypeFromSignature(string signature, out JDWPType type)
        {
            bool bRet = false;
            type = null;

            JDWPCommand command = new JDWPCommand(JDWPCommandSet.VirtualMachine, (byte)JDWPCommandClassVirtualMachine.ClassBySignature);
            // The signature is the command's only data.
            command.DataWriter.WriteData(signature);

            JDWPReply reply;
            if (ExecuteCommand(command, out reply))
            {
                JDWPMessageReader reader = reply.DataReader;

                int numClasses;
                reader.ReadData(out numClasses);

                JDWPTypeTag typeTag;
                byte[] typeID;

                if (
                    (numClasses > 0) &&
                    reader.ReadData(out typeTag) &&
                    reader.ReadData(out typeID, m_jdwpVMProps.RefTypIDSize)
                    )
                {
                    // The signature also decides which typeEnum is passed, so the same call can
                    // yield either a reference type or a JDWPPlsql* type.
                    var typeEnum = JDWPUtils.GetPLSQLTypeEnum(signature);
                    bRet = GetTypeFromID(typeEnum, typeTag, typeID, out type);
                }
            }

            return bRet;
        }

        /// <summary>
        /// Resolves every class that matches a signature. Zero matches give true and an empty list.
        /// Any unreadable entry or failed lookup clears the list and returns false, so callers
        /// never receive a partial list.
        /// </summary>
        internal bool GetClassesFromSignature(string signature, out List<JDWPRefType> lstRefType)
        {
            bool bRet = false;
            lstRefType = null;

            JDWPCommand command = new JDWPCommand(JDWPCommandSet.VirtualMachine, (byte)JDWPCommandClassVirtualMachine.ClassBySignature);
            command.DataWriter.WriteData(signature);

            JDWPReply reply;
            if (ExecuteCommand(command, out reply))
            {
                JDWPMessageReader reader = reply.DataReader;

                int numClasses;
                reader.ReadData(out numClasses);

                // The list exists, and bRet is true, as soon as the command succeeds.
                lstRefType = new List<JDWPRefType>();
                bRet = true;

                for (int i = 0; i < numClasses; i++)
                {
                    // The class status must be read to move past each entry, even though the
                    // lookup below does not use it.
                    if (!(reader.ReadData(out JDWPTypeTag typeTag) && reader.ReadData(out byte[] refTypeID, m_jdwpVMProps.RefTypIDSize) && reader.ReadData(out JDWPClassStatus status)))
                    {
                        bRet = false;
                        lstRefType.Clear();
                        break;
                    }

                    if (!GetRefTypeFromID(typeTag, refTypeID, out JDWPRefType refType))
                    {
                        bRet = false;
                        lstRefType.Clear();
                        break;
                    }

                    lstRefType.Add(refType);
                }
            }

            return bRet;
        }

        /// <summary>
        /// Removes a type from both caches, starting from its signature; the ID entry is removed
        /// using the type's own ID.
        /// </summary>
        internal void RemoveType(string signature)
        {
            if (m_mapSignaturetoType.TryGetValue(signature, out JDWPType type))
            {
                m_mapSignaturetoType.Remove(signature);
                m_mapTypeIDtoType.Remove(type.ID);
            }
        }

        /// <summary>
        /// Same removal, starting from the ID; the signature entry is removed only when the type
        /// has a non-empty signature.
        /// </summary>
        internal void RemoveType(byte[] typeID)
        {
            if (m_mapTypeIDtoType.TryGetValue(typeID, out JDWPType type))
            {
                m_mapTypeIDtoType.Remove(typeID);

                if (!string.IsNullOrEmpty(type?.Signature))
                    m_mapSignaturetoType.Remove(type.Signature);
            }
        }

        /// <summary>
        /// Creates a string in the target VM and wraps the returned object ID.
        /// </summary>
        internal bool CreateStringValue(string strValue, out JDWPRefStringValue strRef)
        {
            bool bRet = false;
            strRef = null;

            JDWPCommand command = new JDWPCommand(JDWPCommandSet.VirtualMachine, (byte)JDWPCommandClassVirtualMachine.CreateString);
            command.DataWriter.WriteData(strValue);

            JDWPReply reply;
            // Both the command and the read of an ObjectIDSize-byte ID must succeed before a
            // wrapper is made.
            if (ExecuteCommand(command, out reply) && reply.DataReader.ReadData(out byte[] strRefID, VMProperties.ObjectIDSize))
            {
                strRef = new JDWPRefStringValue(this, strRefID);
                bRet = true;
            }

            return bRet;
        }

        /// <summary>
        /// Returns the source of the first class that matches the signature. An empty match list or
        /// a failed InitSourceCode returns false with an empty string.
        /// </summary>
        internal bool GetSource(string strSignature, out string strSource)
        {
            bool bRet = false;
            strSource = string.Empty;

            if (GetClassesFromSignature(strSignature, out List<JDWPRefType> lstRefType))
            {
                if (lstRefType.Count > 0)
                {
                    // Only the first match is used when several classes share the signature.
                    JDWPRefType refType = lstRefType[0];
                    if (refType.InitSourceCode())
                    {
                        strSource = refType.SourceCode;
                        bRet = true;
                    }
                }
            }

            return bRet;
        }

        /// <summary>
        /// Clears every breakpoint in the VM with a single EventRequest command that carries no
        /// data.
        /// </summary>
        internal bool ClearAllBreakpoints()
        {
            using (var logger = new MethodLogger("Clear All Breakpoints"))
            {
                JDWPCommand command = new JDWPCommand(JDWPCommandSet.EventRequest, (byte)JDWPCommandClassEventRequest.ClearAllBreakpoints);
                return ExecuteCommand(command);
            }
        }
    }
}
