using System.Collections.Generic;

namespace VelreNia.JDWP
{
    /// <summary>
    /// Represents a "thread" in the context of the designed debugger.
    /// Note that the "thread" here is different from the traditional definition of a "thread" in a Java environment, for debugger is a representation of a PLSQL Virtual Machine.
    /// </summary>
    internal class JDWPThread
    {
        /// <summary>
        /// Constructor
        /// </summary>
        internal JDWPThread(JDWPVirtualMachine virtualMachine, byte[] threadID)
        {
            // The VM is kept because every command in this class is sent through it, and the ID is
            // the raw thread reference written into each command.
            m_virtualMachine = virtualMachine;
            m_id = threadID;
        }

        /// <summary>
        /// This field contains the unique identity of current thread object
        /// </summary>
        internal byte[] ID
        {
            get { return m_id; }
            set { m_id = value; }
        }

        /// <summary>
        /// Get current thread name
        /// </summary>
        internal bool GetName(out string name)
        {
            bool bOK = false;
            name = null;
            JDWPCommand cmd = new JDWPCommand(JDWPCommandSet.ThreadReference, JDWPCommandSetThreadReference.Name);
            cmd.DataWriter.WriteData(m_id); // (In ReferenceTypeID) thread
            if (m_virtualMachine.ExecuteCommand(cmd, out JDWPReply reply))
            {
                if (reply.DataReader.ReadData(out name))
                {
                    bOK = true;
                }
            }
            return bOK;
        }

        /// <summary>
        /// Return frames in a current thread
        /// </summary>
        internal bool GetFrames(out List<JDWPStackFrame> lstFrames)
        {
            bool bOK = false;
            lstFrames = null;
            JDWPCommand cmd = new JDWPCommand(JDWPCommandSet.ThreadReference, JDWPCommandSetThreadReference.Frames);
            JDWPMessageWriter writer = cmd.DataWriter;
            writer.WriteData(m_id); // (In ReferenceTypeID) thread
            // Start at frame 0 with length -1 so one round trip returns the whole stack; frame 0
            // is the current (topmost) frame.
            writer.WriteData(0);	// (In int)			startFrame
            writer.WriteData(-1);	// (In int)			length   //-1: all remaining stack frames.

            if (m_virtualMachine.ExecuteCommand(cmd, out JDWPReply reply))
            {
                JDWPMessageReader reader = reply.DataReader;
                // If even the count cannot be read, lstFrames stays null; later failures leave an
                // empty list instead.
                if (reader.ReadData(out int nFrames))
                {
                    lstFrames = new List<JDWPStackFrame>();
                    bool bAllReadOK = true;
                    for (int i = 0; i < nFrames; i++)
                    {
                        // Each frame ID is read with the VM's FrameIDSize; if that size is wrong,
                        // every later field in the reply is read at the wrong offset.
                        if (!reader.ReadData(out byte[] stackFrameID, m_virtualMachine.VMProperties.FrameIDSize) // (In FrameID)			frameID
                            || !reader.ReadData(out JDWPLocation stackFrameLocation, m_virtualMachine))          // (In Location)		frameLocation
                        {
                            // A partial stack is never handed out: on any bad frame the list is
                            // emptied and false is returned.
                            bAllReadOK = false;
                            lstFrames.Clear();
                            break;
                        }
                        lstFrames.Add(new JDWPStackFrame(m_virtualMachine, stackFrameID, m_id, stackFrameLocation));
                    }
                    bOK = bAllReadOK;
                }
            }
            return bOK;
        }

        /// <summary>
        /// Returns the suspend count for this thread.
        /// </summary>
        internal bool GetSuspendCount(out int suspendCount)
        {
            bool bOK = false;
            suspendCount = 0;
            JDWPCommand cmd = new JDWPCommand(JDWPCommandSet.ThreadReference, JDWPCommandSetThreadReference.SuspendCount);
            cmd.DataWriter.WriteData(m_id); // (In ReferenceTypeID) thread
            if (m_virtualMachine.ExecuteCommand(cmd, out JDWPReply reply))
            {
                if (reply.DataReader.ReadData(out suspendCount))
                    bOK = true;
            }
            return bOK;
        }

        /// <summary>
        /// Suspend thread
        /// </summary>
        internal bool Suspend()
        {
            JDWPCommand cmd = new JDWPCommand(JDWPCommandSet.ThreadReference, JDWPCommandSetThreadReference.Suspend);
            cmd.DataWriter.WriteData(m_id); // (In ReferenceTypeID) thread
            // Only the success of the exchange is reported; no reply data is read.
            return m_virtualMachine.ExecuteCommand(cmd);
        }

        /// <summary>
        /// Resume thread, call this method when the target is waiting event reported.
        /// </summary>
        internal bool Resume()
        {
            JDWPCommand cmd = new JDWPCommand(JDWPCommandSet.ThreadReference, JDWPCommandSetThreadReference.Resume);
            cmd.DataWriter.WriteData(m_id); // (In ReferenceTypeID) thread
            return m_virtualMachine.ExecuteCommand(cmd);
        }

        /// <summary>
        /// Stops this thread with the given throwable as an asynchronous exception, as if done by throwable.
        /// </summary>
        internal bool Stop(byte[] exceptionID)
        {
            JDWPCommand cmd = new JDWPCommand(JDWPCommandSet.ThreadReference, JDWPCommandSetThreadReference.Stop);
            JDWPMessageWriter writer = cmd.DataWriter;
            writer.WriteData(m_id);       // (In ReferenceTypeID) thread
            // The exception ID bytes are written as given, after the thread ID, in that order.
            writer.WriteData(exceptionID);// (In TaggedObjectID)	throwable
            return m_virtualMachine.ExecuteCommand(cmd);
        }

        /// <summary>
        /// Return top stack frame in a current thread
        /// </summary>
        internal bool GetTopFrame(out JDWPStackFrame stackFrame)
        {
            bool bOK = false;
            stackFrame = null;
            // The whole stack is fetched just to take its first entry, so this costs as much as
            // GetFrames.
            if (GetFrames(out List<JDWPStackFrame> lstStackFrames))
            {
                // A thread with no frames gives false with a null frame, the same as a failed
                // request.
                if (lstStackFrames.Count > 0)
                {
                    stackFrame = lstStackFrames[0];
                    bOK = true;
                }
            }
            return bOK;
        }

        /// <summary>
        /// Get thread status and suspend status
        /// </summary>
        internal bool GetStatus(out JDWPThreadStatus status, out int suspendStatus)
        {
            bool bOK = false;
            // RUNNING and 0 are only placeholders for failure; callers must check the return
            // value, not the status.
            status = JDWPThreadStatus.RUNNING;
            suspendStatus = 0;
            JDWPCommand cmd = new JDWPCommand(JDWPCommandSet.ThreadReference, JDWPCommandSetThreadReference.Status);
            cmd.DataWriter.WriteData(m_id); // (In ReferenceTypeID) thread
            if (m_virtualMachine.ExecuteCommand(cmd, out JDWPReply reply))
            {
                JDWPMessageReader reader = reply.DataReader;	// Out data
                if (reader.ReadData(out int nThreadStatus) && reader.ReadData(out suspendStatus))
                {
                    // The integer is cast without checking, so a status the enum does not name
                    // passes through as an unnamed value.
                    status = (JDWPThreadStatus)nThreadStatus;
                    bOK = true;
                }
            }
            return bOK;
        }

        private JDWPVirtualMachine m_virtualMachine;        // The Virtual machine holds current thread object
        private byte[] m_id;                                // Current thread ID 
    }
}
