using System.IO;

namespace QuaveVel.Common
{
    /// <summary>
    /// LogTextWriter
    /// Simple sink to log to a TextWriter
    /// Useful to log to Std out or to a console window
    /// </summary>
    internal class LogTextWriter : ILogWriter
    {
        private readonly TextWriter _textWriter;

        internal LogTextWriter(TextWriter tw)
        {
            _textWriter = tw;
        }

        /// <summary>
        /// Flushes after every message so output shows at once, even if the process ends without
        /// closing the writer.
        /// </summary>
        public void Write(string message)
        {
            _textWriter.Write(message);
            _textWriter.Flush();
        }
    }
}
