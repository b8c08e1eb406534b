/*
 * File sink that keeps one FileStream open from construction until Dispose. It writes each message
 * as UTF-8 bytes and flushes under the base class lock, so concurrent writers do not interleave.
 */
using System;
using System.IO;
using System.Text;

namespace QuaveVel.Common
{
    /// <summary>
    /// LogWriter
    /// Simple sink to log to File
    /// </summary>
    internal class LogWriter : LogWriterBase, IDisposable
    {
        private FileStream _stream;

        internal LogWriter(string fileName) : base(fileName)
        {
            // OpenOrCreate reuses an existing file without truncating it, and the stream starts at
            // position 0.
            _stream = new FileStream(LogFilePath, FileMode.OpenOrCreate);
        }

        public override void Write(string message)
        {
            byte[] messageBuffer = Encoding.UTF8.GetBytes(message);
            lock (_fileLock)
            {
                _stream.Write(messageBuffer, 0, messageBuffer.Length);
                _stream.Flush();
            }
        }

        public void Dispose()
        {
            if (_stream != null)
            {
                lock (this)
                {
                    _stream.Flush();
                    _stream.Close();
                    _stream = null;
                }
            }
        }
    }
}
