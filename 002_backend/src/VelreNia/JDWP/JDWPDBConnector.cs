using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Net.Sockets;
using VelreNia.JDWP;

namespace VelreNia.JDWP
{
	/// <summary>
	/// Owns one connected socket and moves JDWP packets both ways on two background tasks: a
	/// receiver that splits the byte stream into packets and a sender that drains the VM's command
	/// queue.
	/// </summary>
	public class JDWPDBConnector
    {
	    private CancellationToken m_cancellationToken;
	    private Socket m_connectedSocket;

	    public JDWPDBConnector(CancellationToken cancellationToken, Socket connectedSocket)
        {
            m_cancellationToken = cancellationToken; 
            m_connectedSocket = connectedSocket;
        }

        /// <summary>
        /// Returns only after both loops have started running, so nothing queued or sent after this
        /// call can come before the receiver or sender is active.
        /// </summary>
        internal void StartSendReceiveThreads(JDWPVirtualMachine virtualMachine)
        {
            ManualResetEvent startedMessageSenderThreadEvent = new ManualResetEvent(false);
            ManualResetEvent startedMessageReceiverThreadEvent = new ManualResetEvent(false);
            (new Task(() => MessageReceiverThreadProc(m_cancellationToken, m_connectedSocket, virtualMachine, startedMessageReceiverThreadEvent))).Start();
            (new Task(() => MessageSenderThreadProc(m_cancellationToken, m_connectedSocket, virtualMachine, startedMessageSenderThreadEvent))).Start();

            // Each event is set as the first step of its loop, so these waits end as soon as both
            // tasks are scheduled.
            startedMessageReceiverThreadEvent.WaitOne();
            startedMessageSenderThreadEvent.WaitOne();
        }

        internal void Terminate()
        {
            // Shutdown and close only while still connected. Closing makes a Receive blocked on
            // the receiver task fail, and the receiver treats that failure as the end of the
            // connection.
            if (m_connectedSocket != null && m_connectedSocket.Connected)
            {
                m_connectedSocket.Shutdown(SocketShutdown.Both);
                m_connectedSocket.Close();
            }
        }

        /// <summary>
        /// Bytes are collected across reads because one Receive may hold part of a packet or
        /// several packets. Any read failure or a zero-length read queues a VM death event and ends
        /// the loop.
        /// </summary>
        internal static void MessageReceiverThreadProc(CancellationToken cancelToken, Socket connectedSocket, JDWPVirtualMachine virtualMachine, ManualResetEvent startedMessageReceiverThreadEvent)
        {
            startedMessageReceiverThreadEvent.Set();
            List<Byte> lstBytes = new List<Byte>();
            Byte[] newBytes = null;
            Int32 recieveLength;
            Int32 iPacketSize = 0;
            while (!cancelToken.IsCancellationRequested && connectedSocket.Connected)
            {
                newBytes = new Byte[1024];
                try
                {
                    recieveLength = connectedSocket.Receive(newBytes);
                }
                catch
                {
                    recieveLength = 0;
                }
                if (recieveLength == 0)
                {
                    // Queue a death event so consumers waiting on the event queue learn the VM is
                    // gone instead of waiting forever.
                    virtualMachine.AddVMDeathToEventQueue();
                    break;
                }
                // Trim to the bytes actually read so the unused zeroed part of the 1024-byte
                // buffer is not added to the stream.
                Array.Resize(ref newBytes, recieveLength);
                lstBytes.AddRange(newBytes);
                // The size is read once per pending packet. A result of 0 is left to be retried
                // after the next read.
                if (iPacketSize == 0)
                {
                    iPacketSize = JDWPMessageReader.GetPacketSize(lstBytes);
                }
                if (iPacketSize > 0 && iPacketSize <= lstBytes.Count)
                {
                    // May consume several packets and leave a partial one buffered, so the size is
                    // reset and read again from whatever remains.
                    ProcessRecievedBytes(lstBytes, virtualMachine);
                    iPacketSize = 0;
                }
            }
        }

        /// <summary>
        /// Sends queued commands one by one. Cancellation while waiting in Take ends the loop
        /// quietly through the catch below.
        /// </summary>
        internal static void MessageSenderThreadProc(CancellationToken cancelToken, Socket connectedSocket, JDWPVirtualMachine virtualMachine, ManualResetEvent startedMessageSenderThreadEvent)
        {
            startedMessageSenderThreadEvent.Set();
            BlockingCollection<JDWPCommand> jdwpCommandsQueue = virtualMachine.JDWPCommandsQueue;
            try
            {
                while (!jdwpCommandsQueue.IsCompleted && !cancelToken.IsCancellationRequested && connectedSocket.Connected)
                {
                    JDWPCommand jdwpCommand = jdwpCommandsQueue.Take(cancelToken);
                    // Null entries in the queue are skipped without sending.
                    if (jdwpCommand != null)
                    {
                        connectedSocket.Send(jdwpCommand.GetCommandMessage());
                    }
                }
            }
            catch (OperationCanceledException) { }
        }

        /// <summary>
        /// Removes every complete packet from the front of the buffer and routes it. Example: with
        /// 30 bytes buffered and a first packet of 20, those 20 are removed and routed, and if the
        /// next size is above 10 the remaining 10 stay for the next read.
        /// </summary>
        private static void ProcessRecievedBytes(List<Byte> lstBytes, JDWPVirtualMachine virtualMachine)
        {
            while (lstBytes.Count > 0)
            {
                Int32 packetSize = JDWPMessageReader.GetPacketSize(lstBytes);
                // A size of 0 or a packet larger than what is buffered means more data is needed,
                // so the tail is kept unchanged.
                if (packetSize == 0 || packetSize > lstBytes.Count)
                {
                    break;
                }
                Byte[] newBytes = new Byte[packetSize];
                lstBytes.CopyTo(0, newBytes, 0, (Int32)packetSize);
                lstBytes.RemoveRange(0, (Int32)packetSize);

                // Replies go to the reply queue for the waiting command. All other packets come
                // from the VM and go to the event queue.
                if (JDWPUtils.IsReplyMessage(newBytes))
                {
                    virtualMachine.AddToReplyQueue(newBytes);
                }
                else
                {
                    virtualMachine.AddToEventQueue(newBytes);
                }
            }
        }
    }
}
