using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Diagnostics;

namespace VelreNia.JDWP
{
    /**************************************************************
     *                       Event Modifier
     *************************************************************/
    // Event modifier for exception only
    internal class JDWPExceptionModifierInfo
    {
        /// <summary>
        /// Values for an ExceptionOnly modifier, written as type ID, then a caught byte, then an
        /// uncaught byte.
        /// </summary>
        private byte[] m_exceptionTypeID;
        private bool m_notifyCaught;
        private bool m_notifyUncaught;

        internal byte[] ExceptionTypeID { get { return m_exceptionTypeID; } }
        internal bool NotifyCaught { get { return m_notifyCaught; } }
        internal bool NotifyUncaught { get { return m_notifyUncaught; } }

        internal JDWPExceptionModifierInfo(byte[] exceptionTypeID, bool notifyCaught, bool notifyUncaught)
        {
            m_exceptionTypeID = exceptionTypeID;
            m_notifyCaught = notifyCaught;
            m_notifyUncaught = notifyUncaught;
        }
    }

    // Event modifier for FIELD_ACCESS and FIELD_MODIFICATION
    internal class JDWPFieldModifierInfo
    {
        /// <summary>
        /// Values for a FieldOnly modifier. WriteModifier writes RefTypeID before FieldID, the
        /// reverse of the constructor's parameter order.
        /// </summary>
        private byte[] m_fieldID;
        private byte[] m_refTypeID;

        internal byte[] FieldID { get { return m_fieldID; } }
        internal byte[] RefTypeID { get { return m_refTypeID; } }

        internal JDWPFieldModifierInfo(byte[] fieldID, byte[] refTypeID)
        {
            m_fieldID = fieldID;
            m_refTypeID = refTypeID;
        }
    }

    // Event modifier for step.
    internal class JDWPStepModifierInfo
    {
        /// <summary>
        /// Values for a Step modifier, written as the thread ID followed by size and depth as ints.
        /// </summary>
        private byte[] m_threadID;
        private int m_size;
        private int m_depth;

        internal byte[] ThreadID { get { return m_threadID; } }
        internal int Size { get { return m_size; } }
        internal int Depth { get { return m_depth; } }

        internal JDWPStepModifierInfo(byte[] threadID, int size, int depth)
        {
            m_threadID = threadID;
            m_size = size;
            m_depth = depth;
        }
    }

    /**************************************************************
     *                    JDWP Event Request class
     *************************************************************/
    // Base class of Event request.
    internal abstract class JDWPEventRequest
    {
        /// <summary>
        /// A request is built locally and collects modifiers. It only reaches the VM on Enable, so
        /// later changes to policy or modifiers are not sent.
        /// </summary>
        protected JDWPVirtualMachine m_virtualMachine;
        private JDWPEventKind m_eventKind;
        private JDWPSuspendPolicy m_suspendPolicy;
        /// <summary>
        /// Sent in the order added. JDWP applies modifiers in that order, so a Count placed before
        /// a class filter also counts events that the filter later drops.
        /// </summary>
        private List<JDWPEventModifier> m_modifiers;
        /// <summary>
        /// -1 until Enable reads an ID from the reply.
        /// </summary>
        private int m_requestID;

        internal List<JDWPEventModifier> Modifiers { get { return m_modifiers; } }
        internal JDWPEventKind EventKind { get { return m_eventKind; } }
        internal int RequestID { get { return m_requestID; } }

        // Suspend policy for this event request. The suspend policy is used when an event come.
        internal JDWPSuspendPolicy SuspendPolicy { get { return m_suspendPolicy; } }

        // User data can be registered to the event request. It can be retrieved when the event for the event request is occurred. 
        internal object DataContext { get; set; }

        // Constructor.
        internal JDWPEventRequest(JDWPVirtualMachine virtualMachine, JDWPEventKind eventKind, JDWPSuspendPolicy suspendPolicy)
        {
            m_virtualMachine = virtualMachine;
            m_eventKind = eventKind;
            m_suspendPolicy = suspendPolicy;
            m_modifiers = new List<JDWPEventModifier>();
            m_requestID = -1;
        }

        // Enable event request.
        // If success, the reqeust ID will be generated.
        internal bool Enable()
        {
            bool bEnabled = false;

            // Make command (EventRequest command set, Set command)

            JDWPCommand eventRequestCmd = new JDWPCommand(15, 1);
            JDWPMessageWriter msgWriter = eventRequestCmd.DataWriter;

            // Body layout of the Set command: event kind byte, suspend policy byte, modifier count
            // as int, then each modifier.
            msgWriter.WriteData((byte)m_eventKind);
            msgWriter.WriteData((byte)m_suspendPolicy);
            // The count comes from the same list that is written below, so the two always agree.
            msgWriter.WriteData(m_modifiers.Count);
            foreach (JDWPEventModifier modifier in m_modifiers)
            {
                WriteModifier(modifier, msgWriter);
            }

            // Execute command
            JDWPReply reply;
            if (m_virtualMachine.ExecuteCommand(eventRequestCmd, out reply))
            {
                // Retrieve info from the reply
                JDWPMessageReader msgReader = reply.DataReader;
                // Registration happens only when the reply carries a request ID; otherwise nothing
                // is added and false is returned. Each call sends a new Set command and replaces
                // m_requestID.
                if (msgReader.ReadData(out m_requestID))
                {
                    // Register to request map
                    m_virtualMachine.EventRequestManager.AddToEventRequestMap(m_requestID, this);

                    bEnabled = true;
                }
            }

            return bEnabled;
        }

        internal bool Disable()
        {
            // Make command (EventRequest command set, Clear command)
            JDWPCommand eventRequestCmd = new JDWPCommand(15, 2);
            JDWPMessageWriter msgWriter = eventRequestCmd.DataWriter;
            // Clear names the request by kind and ID, so both must be the ones Enable sent and
            // received.
            msgWriter.WriteData((byte)m_eventKind);
            msgWriter.WriteData(m_requestID);

            // Execute command
            JDWPReply reply;
            bool bExecuteResult = m_virtualMachine.ExecuteCommand(eventRequestCmd, out reply);

            // Regardless the execute result, remove this from the request map
            m_virtualMachine.EventRequestManager.RemoveFromEventRequestMap(m_requestID);

            // Returns only the command result; the map entry is gone either way.
            return bExecuteResult;
        }

        // Add modifier.
        internal void AddModifier(EvtModifierKind modifierKind, object modifierValue)
        {
            // Nothing is checked here. The value's type must match what WriteModifier casts it to
            // for that kind, e.g. byte[] for ThreadOnly and int for Count, or Enable throws
            // InvalidCastException.
            m_modifiers.Add(new JDWPEventModifier(modifierKind, modifierValue));
        }


        /*****************   AddXXXFilter utility functions ***********************/
        //Convenience method to add a class filter.
        internal void AddClassFilter(string strPattern)
        {
            AddModifier(EvtModifierKind.ClassMatch, strPattern);
        }

        //Convenience method to add a class filter based on class ID.
        internal void AddClassOnlyFilter(byte[] refTpeID)
        {
            AddModifier(EvtModifierKind.ClassOnly, refTpeID);
        }

        //Convenience method to add a thread-specific filter.
        internal void AddThreadOnlyFilter(byte[] threadID)
        {
            AddModifier(EvtModifierKind.ThreadOnly, threadID);
        }

        //Convenience method to add a class exclusion filter.
        internal void AddClassExclusionFilter(string strPattern)
        {
            AddModifier(EvtModifierKind.ClassExclude, strPattern);
        }

        //Convenience method to add a count filter.
        internal void AddCountFilter(int count)
        {
            AddModifier(EvtModifierKind.Count, count);
        }

        // Write modifier information to JDWPMessageWriter
        internal void WriteModifier(JDWPEventModifier modifier, JDWPMessageWriter msgWriter)
        {
            // The kind byte always goes first, followed by the kind-specific value.
            msgWriter.WriteData((byte)modifier.ModifierKind);

            switch (modifier.ModifierKind)
            {
                // TypeOnly (ReferenceType)
                case JDWP.EvtModifierKind.ClassOnly:
                // ThreadOnly (ThreadID)
                case JDWP.EvtModifierKind.ThreadOnly:
                    // IDs are written as raw bytes, so their length must equal the VM's ID size.
                    msgWriter.WriteData((byte[])modifier.ModifierValue);
                    break;
                // ClassMatch (String)
                case JDWP.EvtModifierKind.ClassMatch:
                // ClassExclude (String)
                case JDWP.EvtModifierKind.ClassExclude:
                    msgWriter.WriteData((String)modifier.ModifierValue);
                    break;
                // LocationOnly (Location)
                case JDWP.EvtModifierKind.LocationOnly:
                    msgWriter.WriteData((JDWPLocation)modifier.ModifierValue);
                    break;
                // ExceptionOnly (ReferenceType, caught, uncaught)
                case JDWP.EvtModifierKind.ExceptionOnly: 
                    JDWPExceptionModifierInfo exceptionInfo = (JDWPExceptionModifierInfo)modifier.ModifierValue;
                    msgWriter.WriteData(exceptionInfo.ExceptionTypeID);
                    // Booleans are sent as a single byte, 1 or 0.
                    msgWriter.WriteData((byte)(exceptionInfo.NotifyCaught ? 1 : 0));
                    msgWriter.WriteData((byte)(exceptionInfo.NotifyUncaught ? 1 : 0));
                    break;
                // FieldOnly (ReferenceType, FiledID)
                case JDWP.EvtModifierKind.FieldOnly:
                    JDWPFieldModifierInfo fieldInfo = (JDWPFieldModifierInfo)modifier.ModifierValue;
                    msgWriter.WriteData(fieldInfo.RefTypeID);
                    msgWriter.WriteData(fieldInfo.FieldID);
                    break;
                // Step
                case JDWP.EvtModifierKind.Step:
                    JDWPStepModifierInfo stepInfo = (JDWPStepModifierInfo)modifier.ModifierValue;
                    msgWriter.WriteData(stepInfo.ThreadID);
                    msgWriter.WriteData(stepInfo.Size);
                    msgWriter.WriteData(stepInfo.Depth);
                    break;
                // Conditional (no value written)
                case JDWP.EvtModifierKind.Conditional:
                    break;
                // Count (int)
                case JDWP.EvtModifierKind.Count:
                    msgWriter.WriteData((int)modifier.ModifierValue);
                    break;
                // InstanceOnly (objectId)
                case JDWP.EvtModifierKind.InstanceOnly:
                    msgWriter.WriteData((byte[])(modifier.ModifierValue));
                    break;
                default:
                    break;
            }
        }

        // Set suspend policy for event request. The suspend policy is used when an event come.
        internal void SetSuspendPolicy(JDWPSuspendPolicy policy)
        {
            // Only Enable reads this, so a change made after Enable does not reach the VM.
            m_suspendPolicy = policy;
        }
    }

    /**************************************************************
     *                   Event Request Manager
     *************************************************************/
    //Event request factory.
    internal class JDWPEventRequestManager
    {
        /// <summary>
        /// Keyed by the request ID the VM assigned. The concurrent map lets registration, removal
        /// and lookup run without extra locking.
        /// </summary>
        ConcurrentDictionary<int, JDWPEventRequest> m_eventMap;
        private JDWPVirtualMachine m_virtualMachine;

        internal JDWPEventRequestManager(JDWPVirtualMachine virtualMachine)
        {
            m_virtualMachine = virtualMachine;
            m_eventMap = new ConcurrentDictionary<int, JDWPEventRequest>();
        }

        //Create a new MethodEntryRequest.
        internal JDWPMethodEntryRequest CreateMethodEntryRequest()
        {
            return new JDWPMethodEntryRequest(m_virtualMachine);
        }

        // Create a new MethodExitRequest.
        internal JDWPMethodExitRequest CreateMethodExitRequest()
        {
            return new JDWPMethodExitRequest(m_virtualMachine);
        }

        // Create a new ThreadStartRequest.
        internal JDWPThreadStartRequest CreateThreadStartRequest()
        {
            return new JDWPThreadStartRequest(m_virtualMachine);
        }

        // Create a new ThreadDeathRequest.
        internal JDWPThreadDeathRequest CreateThreadDeathRequest()
        {
            return new JDWPThreadDeathRequest(m_virtualMachine);
        }

        // Create a new StepRequest.
        internal JDWPStepRequest CreateStepRequest(JDWPThread thread, int size, int depth)
        {
            JDWPStepRequest stepRequest = new JDWPStepRequest(m_virtualMachine);
            // size and depth are passed to the VM as given, without checks.
            stepRequest.AddModifier(EvtModifierKind.Step, new JDWPStepModifierInfo(thread.ID, size, depth));

            return stepRequest;
        }

        // Create a new ClassPrepareRequest.
        internal JDWPClassPrepareRequest CreateClassPrepareRequest()
        {
            return new JDWPClassPrepareRequest(m_virtualMachine);
        }

        // Create a new ClassUnloadRequest.
        internal JDWPClassUnloadRequest CreateClassUnloadRequest()
        {
            return new JDWPClassUnloadRequest(m_virtualMachine);
        }

        // Create a new BreakpointRequest.
        internal JDWPBreakpointRequest CreateBreakpointRequest(JDWPLocation location)
        {
            JDWPBreakpointRequest breakpointRequest = new JDWPBreakpointRequest(m_virtualMachine);
            breakpointRequest.AddModifier(EvtModifierKind.LocationOnly, location);

            return breakpointRequest;
        }

        // Create a new ExceptionRequest
        internal JDWPExceptionRequest CreateExceptionRequest(JDWPRefType exceptionType, bool notifyCaught, bool notifyUncaught)
        {
            JDWPExceptionRequest exceptionRequest = new JDWPExceptionRequest(m_virtualMachine);
            // Without a type, a zero-filled ID of RefTypIDSize bytes is sent so the modifier keeps
            // its fixed width.
            byte[] exceptionTypeID = exceptionType != null ? exceptionType.ID : new byte[m_virtualMachine.VMProperties.RefTypIDSize];
            exceptionRequest.AddModifier(EvtModifierKind.ExceptionOnly, new JDWPExceptionModifierInfo(exceptionTypeID, notifyCaught, notifyUncaught));

            return exceptionRequest;
        }

        // Create a new FieldAccessRequest
        internal JDWPFieldAccessRequest CreateFieldAccessRequest(byte[] fieldID, byte[] refTypeID, byte[] classID)
        {
            JDWPFieldAccessRequest fieldAccessRequest = new JDWPFieldAccessRequest(m_virtualMachine);
            fieldAccessRequest.AddModifier(EvtModifierKind.FieldOnly, new JDWPFieldModifierInfo(fieldID, refTypeID));

            return fieldAccessRequest;
        }

        // Create a new FieldModificationRequest
        internal JDWPFieldModificationRequest CreateFieldModificationRequest(byte[] fieldID, byte[] refTypeID, byte[] classID)
        {
            JDWPFieldModificationRequest fieldModificationRequest = new JDWPFieldModificationRequest(m_virtualMachine);
            fieldModificationRequest.AddModifier(EvtModifierKind.FieldOnly, new JDWPFieldModifierInfo(fieldID, refTypeID));
            return fieldModificationRequest;
        }

        // Add to event request table (RequestID, EventRequest)
        internal bool AddToEventRequestMap(int requestID, JDWPEventRequest eventRequest)
        {
            // TryAdd keeps an existing entry. A duplicate ID returns false and the new request is
            // not stored.
            return m_eventMap.TryAdd(requestID, eventRequest);
        }

        // Remove from event request table
        internal bool RemoveFromEventRequestMap(int requestID)
        {
            // Returns false if the ID was never registered or was already removed.
            return m_eventMap.TryRemove(requestID, out _);
        }

        // Retrieve event request registered with specified requestID
        internal bool GetRequestFromEventRequetMap(int requestID, out JDWPEventRequest? request)
        {
            return m_eventMap.TryGetValue(requestID, out request);
        }

        // Registered event requests of a kind
        internal List<JDWPEventRequest> GetRequests(JDWPEventKind eventKind)
        {
            // ToList copies the matches, so later changes to the map do not affect the returned
            // list.
            return m_eventMap.Values.Where(r => r.EventKind == eventKind).ToList();
        }

        // Check if any ClassPrepareRequest that has ClassMatch modifier with the same pattern.
        internal bool HasClassPrepareRequestForBP(string strSignagure)
        {
            // The comparison is exact and case-sensitive text, so a pattern matches only an
            // identical pattern, e.g. "a.*" does not match "a.B".
            JDWPEventRequest eventRequest;
            foreach (var pair in m_eventMap)
            {
                eventRequest = pair.Value;
                if (eventRequest.EventKind == JDWPEventKind.CLASS_PREPARE)
                {
                    foreach (var modifier in eventRequest.Modifiers)
                    {
                        if (modifier.ModifierKind == EvtModifierKind.ClassMatch && ((String)modifier.ModifierValue).Equals(strSignagure))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }
    }

    /**************************************************************
     *                       ExceptionRequest
     *************************************************************/
    internal class JDWPExceptionRequest : JDWPEventRequest
    {
        /// <summary>
        /// Every request kind here suspends all threads by default. SetSuspendPolicy must run
        /// before Enable to change that.
        /// </summary>
        internal JDWPExceptionRequest(JDWPVirtualMachine virtualMachine) : base(virtualMachine, JDWPEventKind.EXCEPTION, JDWPSuspendPolicy.ALL)
        {
        }
    }

    /**************************************************************
     *                       FieldRequest
     *************************************************************/
    internal abstract class JDWPFieldRequest : JDWPEventRequest
    {
        internal JDWPFieldRequest(JDWPVirtualMachine virtualMachine, JDWPEventKind eventKind, JDWPSuspendPolicy suspendPolicy) : base(virtualMachine, eventKind, suspendPolicy)
        {
        }
    }

    // Request notification of field access.
    internal class JDWPFieldAccessRequest : JDWPFieldRequest
    {
        internal JDWPFieldAccessRequest(JDWPVirtualMachine virtualMachine) : base(virtualMachine, JDWPEventKind.FIELD_ACCESS, JDWPSuspendPolicy.ALL)
        {
        }
    }

    // Request notification of field modification.
    internal class JDWPFieldModificationRequest : JDWPFieldRequest
    {
        internal JDWPFieldModificationRequest(JDWPVirtualMachine virtualMachine) : base(virtualMachine, JDWPEventKind.FIELD_MODIFICATION, JDWPSuspendPolicy.ALL)
        {
        }
    }

    /**************************************************************
     *                    MethodEntryRequest
     *************************************************************/
    // Request notification of entry into a method.
    internal class JDWPMethodEntryRequest : JDWPEventRequest
    {
        internal JDWPMethodEntryRequest(JDWPVirtualMachine virtualMachine) : base(virtualMachine, JDWPEventKind.METHOD_ENTRY, JDWPSuspendPolicy.ALL)
        {
        }
    }

    /**************************************************************
     *                    MethodExitRequest
     *************************************************************/
    // Request notification of exit from a method.
    internal class JDWPMethodExitRequest : JDWPEventRequest
    {
        internal JDWPMethodExitRequest(JDWPVirtualMachine virtualMachine) : base(virtualMachine, JDWPEventKind.METHOD_EXIT, JDWPSuspendPolicy.ALL)
        {
        }
    }

    /**************************************************************
     *                       StepRequest
     *************************************************************/
    //Request event for step.
    internal class JDWPStepRequest : JDWPEventRequest
    {
        internal JDWPStepRequest(JDWPVirtualMachine virtualMachine) : base(virtualMachine, JDWPEventKind.SINGLE_STEP, JDWPSuspendPolicy.ALL)
        {
        }
    }

    /**************************************************************
     *                      ThreadDeathRequest
     *************************************************************/
    //Request notification of exit from a thread.
    internal class JDWPThreadDeathRequest : JDWPEventRequest
    {
        internal JDWPThreadDeathRequest(JDWPVirtualMachine virtualMachine) : base(virtualMachine, JDWPEventKind.THREAD_END, JDWPSuspendPolicy.ALL)
        {
        }
    }

    /**************************************************************
     *                       ThreadStartRequest
     *************************************************************/
    //Request notification of start of a thread.
    internal class JDWPThreadStartRequest : JDWPEventRequest
    {
        internal JDWPThreadStartRequest(JDWPVirtualMachine virtualMachine) : base(virtualMachine, JDWPEventKind.THREAD_START, JDWPSuspendPolicy.ALL)
        {
        }
    }
}
