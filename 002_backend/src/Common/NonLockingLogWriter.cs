using System.IO;
using System.Text;

namespace QuaveVel.Common
{
    /// <summary>
    /// NonLockingLogWriter 
    /// Custom sink to write messages to file
    /// File lock is not held. Every write call will append to the file and flush the file stream. 
    /// </summary>
    internal class NonLockingLogWriter : LogWriterBase
    {
        internal NonLockingLogWriter(string logFile) : base(logFile)
        {

        }
        /// <summary>
        /// Each call opens, appends and closes the file, so no handle is held between writes; the
        /// lock serializes writes through this instance only.
        /// </summary>
        public override void Write(string message)
        {
            lock (_fileLock)
            {
                File.AppendAllText(LogFilePath,message,Encoding.UTF8);
            }
        }
    }
}
