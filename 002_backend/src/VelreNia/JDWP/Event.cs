using System;
using System.Linq;

// Event is the message which is sent by target VM. 

namespace VelreNia.JDWP
{
    // Event for Breapoint.
    internal class JDWPBreakpointEvent : JDWPLocatableEvent
    {
        /// <summary>
        /// Only the constructor and this property's setter touch this flag. Parsing never sets it.
        /// </summary>
        private bool m_bWithStepEvent;
        internal bool IsWithStepEvent
        {
            get { return m_bWithStepEvent; }
            set { m_bWithStepEvent = value; }
        }

        internal JDWPBreakpointEvent(JDWPVirtualMachine virtualMachine) : base(virtualMachine, JDWPEventKind.BREAKPOINT)
        {
            m_bWithStepEvent = false;
        }
    }


    // Event for ClassPrepare.
    internal class JDWPClassPrepareEvent : JDWPEvent
    {
        private JDWPThread m_thread;
        private JDWPRefType m_refType;

        internal JDWPThread Thread { get { return m_thread; } }
        internal JDWPRefType RefType { get { return m_refType; } }

        internal JDWPClassPrepareEvent(JDWPVirtualMachine virtualMachine) : base(virtualMachine, JDWPEventKind.CLASS_PREPARE)
        {
        }

        /// <summary>
        /// Fields are read in the order the VM sends them: request ID (base), thread ID, type tag,
        /// type ID, signature, class status. A skipped or reordered read shifts every later field.
        /// Any failed read returns false.
        /// </summary>
        internal override bool RetrieveInfo(ref JDWPMessageReader msgReader)
        {
            bool bRetrieved = false;
            if (base.RetrieveInfo(ref msgReader))
            {
                byte[] threadIDData;
                JDWPTypeTag reftypeTag;
                byte[] reftypeID;
                string signatureString;
                JDWPClassStatus classStatus;
                // ID widths are not fixed. They come from the sizes the VM reported, e.g. 8 bytes
                // when ObjectIDSize is 8.
                if (msgReader.ReadData(out threadIDData, m_virtualMachine.VMProperties.ObjectIDSize) &&
                    msgReader.ReadData(out reftypeTag) &&
                    msgReader.ReadData(out reftypeID, m_virtualMachine.VMProperties.RefTypIDSize) &&
                    msgReader.ReadData(out signatureString) &&
                    msgReader.ReadData(out classStatus))
                {
                    // The thread is stored before the type lookup below, so Thread can be set even
                    // when false is returned.
                    m_thread = new JDWPThread(m_virtualMachine, threadIDData);
                    bRetrieved = m_virtualMachine.GetRefTypeFromID(reftypeTag, reftypeID, signatureString, classStatus, out m_refType);
                }
            }
            return bRetrieved;
        }
    }

    // Event for ClassUnload.
    internal class JDWPClassUnloadEvent : JDWPEvent
    {
        private string m_signature;

        internal JDWPClassUnloadEvent(JDWPVirtualMachine virtualMachine) : base(virtualMachine, JDWPEventKind.CLASS_UNLOAD)
        {
        }

        internal override bool RetrieveInfo(ref JDWPMessageReader msgReader)
        {
            bool bRetrieved = false;
            if (base.RetrieveInfo(ref msgReader))
            {
                if (msgReader.ReadData(out m_signature))
                {
                    // The cached type is removed during parsing, so a successful RetrieveInfo
                    // already has this side effect.
                    m_virtualMachine.RemoveType(m_signature);
                    bRetrieved = true;
                }
            }
            return bRetrieved;
        }
    }

    // Base event class.
    internal abstract class JDWPEvent
    {
        // needed by derived classes.
        protected JDWPVirtualMachine m_virtualMachine;
        private JDWPEventKind m_eventKind;
        /// <summary>
        /// Stays -1 until RetrieveInfo reads the real ID.
        /// </summary>
        protected int m_requestID;

        internal JDWPEventKind EventKind { get { return m_eventKind; } }
        internal int RequestID { get { return m_requestID; } }

        internal JDWPEvent(JDWPVirtualMachine virtualMachine, JDWPEventKind eventKind)
        {
            m_virtualMachine = virtualMachine;
            m_eventKind = eventKind;
            m_requestID = -1;
        }

        //Retrieve detailed notification information from composite event.
        internal virtual bool RetrieveInfo(ref JDWPMessageReader msgReader)
        {
            // The request ID is the first field of every event. Each override therefore calls this
            // first and reads its own fields after it.
            return msgReader.ReadData(out m_requestID);
        }

        // Get registered EventRequest using this event's request ID
        internal bool GetEventRequest(out JDWPEventRequest? request)
        {
            // Returns false when no registered request has this ID, e.g. when Disable ran after
            // the VM sent the event.
            return m_virtualMachine.EventRequestManager.GetRequestFromEventRequetMap(m_requestID, out request);
        }
    }

    // Event for Exception occured.
    internal class JDWPExceptionEvent : JDWPLocatableEvent
    {
        private JDWPLocation m_catchLocation;
        private JDWPTag m_thrownExceptionObjTag;
        private byte[] m_thrownExceptionObjID;

        internal JDWPLocation CatchLocation { get { return m_catchLocation; } }

        internal JDWPExceptionEvent(JDWPVirtualMachine virtualMachine) : base(virtualMachine, JDWPEventKind.EXCEPTION)
        {
        }

        /// <summary>
        /// Only meaningful after RetrieveInfo succeeded. Before that, the tag and ID are unset.
        /// </summary>
        internal bool GetException(out JDWPRefValue thrownObj)
        {
            bool bRet = false;
            thrownObj = null;
            
            JDWPValue valueObj;
            if (JDWPValue.CreateObjectValue(m_virtualMachine, m_thrownExceptionObjTag, m_thrownExceptionObjID, JDWPTypeEnum.REFERENCE, out valueObj))
            {
                thrownObj = (JDWPRefValue)valueObj;
                bRet = true;
            }

            return bRet;
        }

        /// <summary>
        /// Wire order: request ID, thread and throw location (base), then the tagged exception
        /// object ID, then the catch location.
        /// </summary>
        internal override bool RetrieveInfo(ref JDWPMessageReader msgReader)
        {
            bool bRet = false;

            if (base.RetrieveInfo(ref msgReader))
            {
                if(msgReader.ReadData(out m_thrownExceptionObjTag) &&
                    msgReader.ReadData(out m_thrownExceptionObjID, m_virtualMachine.VMProperties.ObjectIDSize) &&
                    msgReader.ReadData(out m_catchLocation, m_virtualMachine))
                {
                    bRet = true;
                }
            }

            return bRet;
        }
    }

    // Event for FieldAccess.
    internal class JDWPFieldAccessEvent : JDWPFieldEvent
    {
        internal JDWPFieldAccessEvent(JDWPVirtualMachine virtualMachine) : base(virtualMachine, JDWPEventKind.FIELD_ACCESS)
        {
        }

        internal override bool RetrieveInfo(ref JDWPMessageReader msgReader)
        {
            return base.RetrieveInfo(ref msgReader);
        }
    }

    // An abstract class of field event
    // See JDWPFieldAccessEvent, JDWPFieldModificationEvent
    internal abstract class JDWPFieldEvent : JDWPLocatableEvent
    {
        private JDWPTypeTag m_typeTag;
        private byte[] m_declaringTypeID;
        private byte[] m_fieldID;
        private JDWPTag m_tag;
        private byte[] m_objectID;
        private bool m_bIsStaticField;

        internal JDWPFieldEvent(JDWPVirtualMachine virtualMachine, JDWPEventKind eventKind) : base(virtualMachine, eventKind)
        {
        }

        /// <summary>
        /// After the locatable prefix come the type tag, declaring type ID, field ID, object tag
        /// and object ID, each ID sized by the VM's reported widths.
        /// </summary>
        internal override bool RetrieveInfo(ref JDWPMessageReader msgReader)
        {
            bool bRetrieved = false;

            if (base.RetrieveInfo(ref msgReader))
            {
                if (msgReader.ReadData(out m_typeTag) &&
                   msgReader.ReadData(out m_declaringTypeID, m_virtualMachine.VMProperties.RefTypIDSize) &&
                   msgReader.ReadData(out m_fieldID, m_virtualMachine.VMProperties.FieldIDSize) &&
                   msgReader.ReadData(out m_tag) &&
                   msgReader.ReadData(out m_objectID, m_virtualMachine.VMProperties.ObjectIDSize))
                {
                    // Check whether this is a static field or not. For static field, the objectID will be 0 (1,2,4 or 8 bytes of 0 according to ObjectIDSiz)
                    m_bIsStaticField = true;
                    foreach (var b in m_objectID)
                    {
                        if (b != 0)
                        {
                            m_bIsStaticField = false;
                            break;
                        }
                    }

                    bRetrieved = true;
                }
            }

            return bRetrieved;
        }

        // Get accessed or modified field.
        internal bool GetField(out JDWPField field)
        {
            JDWPRefType declaringType;
            bool bRet = false;
            field = null;

            // Fails when the declaring type is not known to the VM object or the ID is not one of
            // its fields.
            if (m_virtualMachine.GetRefTypeFromID(m_typeTag, m_declaringTypeID, out declaringType))
            {
                bRet = declaringType.GetFieldFromID(m_fieldID, out field);
            }

            return bRet;
        }

        // Get owner object to which the field belongs.
        internal bool GetObject(out JDWPRefValue objRef)
        {
            JDWPField field;
            JDWPType fieldType;
            JDWPValue refValue;
            bool bRet = false;
            objRef = null;

            // The static check comes first, so static fields, which have no owner object, return
            // false without any lookup.
            if (!m_bIsStaticField && GetField(out field) && field.GetJDWPType(out fieldType) && JDWPValue.CreateObjectValue(m_virtualMachine, m_tag, m_objectID, JDWPTypeEnum.REFERENCE, out refValue))
            {
                objRef = (JDWPRefValue)refValue;
                bRet = true;
            }

            return bRet;
        }
    }

    // Field modification event
    internal class JDWPFieldModificationEvent : JDWPFieldEvent
    {
        private byte m_valueTag;
        private byte[] m_valueObjID;

        internal JDWPFieldModificationEvent(JDWPVirtualMachine virtualMachine) : base(virtualMachine, JDWPEventKind.FIELD_MODIFICATION)
        {
        }

        internal override bool RetrieveInfo(ref JDWPMessageReader msgReader)
        {
            bool bRetrieved = false;

            if (base.RetrieveInfo(ref msgReader))
            {
                // The new value follows as a one-byte tag, then data whose width depends on that
                // tag.
                if (msgReader.ReadData(out m_valueTag) &&
                   msgReader.ReadData(out m_valueObjID, GetValueSize(m_valueTag)))
                {
                    bRetrieved = true;
                }
            }
            return bRetrieved;
        }

        // Size in bytes of a tagged value's data, according to its tag.
        private int GetValueSize(byte valueTag)
        {
            // Primitive tags have fixed widths, e.g. 'I' is 4 bytes and 'J' is 8. 'V' carries no
            // data. Every other tag is read as an object ID of ObjectIDSize bytes.
            switch ((char)valueTag)
            {
                case 'V': return 0;
                case 'B': case 'Z': return 1;
                case 'C': case 'S': return 2;
                case 'F': case 'I': return 4;
                case 'D': case 'J': return 8;
                default: return m_virtualMachine.VMProperties.ObjectIDSize;
            }
        }
    }

    /// <summary>
    /// Base for events that carry a thread and a code location right after the request ID.
    /// </summary>
    internal abstract class JDWPLocatableEvent : JDWPEvent
    {
        protected JDWPLocation m_location;
        protected JDWPThread m_thread;

        internal JDWPLocation Location { get { return m_location; } }
        internal JDWPThread Thread { get { return m_thread; } }

        internal JDWPLocatableEvent(JDWPVirtualMachine virtualMachine, JDWPEventKind eventKind) : base(virtualMachine, eventKind)
        {
        }

        //Retrieve detailed notification information from composite event.
        internal override bool RetrieveInfo(ref JDWPMessageReader msgReader)
        {
            bool bRetrieved = false;
            byte[] threadIDData;

            if (base.RetrieveInfo(ref msgReader))
            {
                // Thread ID first, then location. The thread object is created only when both
                // reads succeed.
                if (msgReader.ReadData(out threadIDData, m_virtualMachine.VMProperties.ObjectIDSize) &&
                    msgReader.ReadData(out m_location, m_virtualMachine))
                {
                    m_thread = new JDWPThread(m_virtualMachine, threadIDData);
                    bRetrieved = true;
                }
            }

            return bRetrieved;
        }
    }

    /**********************************************************************
     *  Event for Method enter
     * 
     **********************************************************************/
    internal class JDWPMethodEntryEvent : JDWPLocatableEvent
    {
        internal JDWPMethodEntryEvent(JDWPVirtualMachine virtualMachine) : base(virtualMachine, JDWPEventKind.METHOD_ENTRY)
        {
        }

        /// <summary>
        /// m_location is null until RetrieveInfo succeeds; in that case false is returned.
        /// </summary>
        internal bool GetMethod(out JDWPMethod method)
        {
            bool bRet = false;
            method = null;

            if(m_location != null)
            {
                bRet = m_location.GetMethod(out method);
            }
            return bRet;
        }
    }

    /************************************************************************
     *       Event for method exit
     * **********************************************************************/
    internal class JDWPMethodExitEvent : JDWPLocatableEvent
    {
        internal JDWPMethodExitEvent(JDWPVirtualMachine virtualMachine) : base(virtualMachine, JDWPEventKind.METHOD_EXIT)
        {
        }

        internal bool GetMethod(out JDWPMethod method)
        {
            bool bRet = false;
            method = null;
            
            if(m_location != null)
            {
                bRet = m_location.GetMethod(out method);
            }

            return bRet;
        }
    }


    // Event for Step.
    internal class JDWPStepEvent : JDWPLocatableEvent
    {
        internal JDWPStepEvent(JDWPVirtualMachine virtualMachine) : base(virtualMachine, JDWPEventKind.SINGLE_STEP)
        {
        }
    }

    // Event for thread death
    internal class JDWPThreadDeathEvent : JDWPEvent
    {
        private JDWPThread m_thread;
        internal JDWPThread Thread { get { return m_thread; } }

        internal JDWPThreadDeathEvent(JDWPVirtualMachine virtualMachine) : base(virtualMachine, JDWPEventKind.THREAD_END)
        {
        }

        internal override bool RetrieveInfo(ref JDWPMessageReader msgReader)
        {
            bool bRetrieved = false;
            if (base.RetrieveInfo(ref msgReader))
            {
                byte[] threadIDData;
                // Only the thread ID follows the request ID.
                if (msgReader.ReadData(out threadIDData, m_virtualMachine.VMProperties.ObjectIDSize))
                {
                    m_thread = new JDWPThread(m_virtualMachine, threadIDData);
                    bRetrieved = true;
                }
            }
            return bRetrieved;
        }
    }

    // Event for thread start
    internal class JDWPThreadStartEvent : JDWPEvent
    {
        private JDWPThread m_thread;
        internal JDWPThread Thread { get { return m_thread; } }

        internal JDWPThreadStartEvent(JDWPVirtualMachine virtualMachine) : base(virtualMachine, JDWPEventKind.THREAD_START)
        {
        }

        internal override bool RetrieveInfo(ref JDWPMessageReader msgReader)
        {
            bool bRetrieved = false;
            if (base.RetrieveInfo(ref msgReader))
            {
                byte[] threadIDData;
                if (msgReader.ReadData(out threadIDData, m_virtualMachine.VMProperties.ObjectIDSize))
                {
                    m_thread = new JDWPThread(m_virtualMachine, threadIDData);
                    bRetrieved = true;
                }
            }
            return bRetrieved;
        }
    }

    // Event for VM Death
    internal class JDWPVMDeathEvent : JDWPEvent
    {
        /// <summary>
        /// Has no override, so only the request ID is read.
        /// </summary>
        internal JDWPVMDeathEvent(JDWPVirtualMachine virtualMachine) : base(virtualMachine, JDWPEventKind.VM_DEATH)
        {
        }
    }

    // Event for VM Disconnected
    internal class JDWPVMDisconnectedEvent : JDWPEvent
    {
        internal JDWPVMDisconnectedEvent(JDWPVirtualMachine virtualMachine) : base(virtualMachine, JDWPEventKind.VM_DISCONNECTED)
        {
        }

        /// <summary>
        /// Adds no fields; the event body is just the request ID.
        /// </summary>
        internal override bool RetrieveInfo(ref JDWPMessageReader msgReader)
        {
            return base.RetrieveInfo(ref msgReader);
        }
    }

    // Event for VM start
    internal class JDWPVMStartEvent : JDWPEvent
    {
        private JDWPThread m_thread;
        internal JDWPThread Thread { get { return m_thread; } }

        internal JDWPVMStartEvent(JDWPVirtualMachine virtualMachine) : base(virtualMachine, JDWPEventKind.VM_INIT)
        {
            
        }

        internal override bool RetrieveInfo(ref JDWPMessageReader msgReader)
        {
            bool bRetrieved = false;
            if (base.RetrieveInfo(ref msgReader))
            {
                byte[] threadIDData;
                // The initial thread ID follows the request ID.
                if (msgReader.ReadData(out threadIDData, m_virtualMachine.VMProperties.ObjectIDSize))
                {
                    m_thread = new JDWPThread(m_virtualMachine, threadIDData);
                    bRetrieved = true;
                }
            }
            return bRetrieved;
        }
    }
}
