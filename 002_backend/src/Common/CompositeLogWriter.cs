using System.Collections.Generic;

namespace QuaveVel.Common
{
    /// <summary>
    /// CompositeLogWriter 
    /// This is a composite sink. 
    /// Maintains list of ILogWriters within and will call every writer in Write call.
    /// Intended to enable multiple sinks like for a console and a file.
    /// </summary>
    internal class CompositeLogWriter : ILogWriter
    {
        internal IList<ILogWriter> Sinks { get; set; }

        /// <summary>
        /// An empty or null logFile leaves Sinks empty, so Write does nothing until a caller adds a
        /// sink.
        /// </summary>
        internal CompositeLogWriter(string logFile)
        {
            Sinks = new List<ILogWriter>();
            // add NonLockingLogWriter only when a log file is given
            if (!string.IsNullOrEmpty(logFile))
            {
                Sinks.Add(new NonLockingLogWriter(logFile));
            }
        }

        public void Write(string message)
        {
            // Sinks are called in list order; an exception from one sink stops the rest for that
            // message.
            foreach (ILogWriter writer in Sinks)
            {
                writer.Write(message);
            }
        }

    }
}
