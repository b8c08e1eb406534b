using System.IO;

namespace QuaveVel.Common
{
    internal abstract class LogWriterBase : ILogWriter
    {
        private static readonly string _FileName = "QuaveVelExtLog";
        /// <summary>
        /// Static, so it is shared by all instances; a later default-named writer starts from the
        /// last number reached, not from 1.
        /// </summary>
        private static int _FileCounter = 1;
        private string logFileName;

        internal LogWriterBase(string fileName)
        {
            // set default filename
            // filename will be QuaveVelExtLog`n.txt where `n is incrementing # based on existing matches.
            if (string.IsNullOrEmpty(fileName))
            {
                // Probes names upward until one does not exist; clearing logFileName makes
                // LogFilePath rebuild the name from the new counter. With QuaveVelExtLog1.txt and
                // QuaveVelExtLog2.txt present, the result is QuaveVelExtLog3.txt.
                while (true)
                {
                    if (File.Exists(LogFilePath))
                    {
                        _FileCounter++;
                        logFileName = null;
                        continue;
                    }
                    else
                    {
                        break;
                    }             
                }
            }
            else
            {
                logFileName = fileName;
            }
        }

        protected string LogFilePath
        {
            get
            {
                // Builds the default name from the current counter only when no name is set.
                if (logFileName == null)
                {
                    logFileName = $"{_FileName}{_FileCounter}.txt";
                }
                return logFileName;
            }
            set
            {
                logFileName = value;
            }
        }

        protected object _fileLock = new object();

        /// <summary>
        /// Write: base class abstract method
        /// All writers have to implement this to define how they write to the sink
        /// </summary>
        /// <param name="message"></param>
        public abstract void Write(string message);
    }
}
