using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace QuaveVel.Common
{
    /// <summary>
    /// Level of a log message; a message is written when its level is not above the configured level.
    /// </summary>
    public enum LogLevel
    {
        Error = 1,
        Information = 2,
        Method_Entry = 3,
        Method_Exit = 4
    }

    /// <summary>
    /// ILogWriter
    /// A sink the Logger writes the formatted messages to
    /// </summary>
    internal interface ILogWriter
    {
        void Write(string message);
    }

    /// <summary>
    /// Logger
    /// Static entry point of the logging: formats the messages and hands them to the configured sink
    /// </summary>
    internal static class Logger
    {
        private static ILogWriter s_writer;

        /// <summary>
        /// The current settings (enabled, level, file)
        /// </summary>
        internal static LoggingSettings Settings { get; } = new LoggingSettings();

        /// <summary>
        /// When true, the caller details (member, file, line) and the method entry/exit traces are left out
        /// </summary>
        internal static bool IgnoreDetails { get; set; }

        /// <summary>
        /// This replaces the sink without touching Settings.LogFile. Until a writer is set, every
        /// message is dropped.
        /// </summary>
        internal static void Configure(bool enabled, LogLevel level, ILogWriter writer)
        {
            Settings.Enable = enabled;
            Settings.Level = level;
            s_writer = writer;
        }

        /// <summary>
        /// LogFile is recorded before the writer is built, so Settings reflects the file even if
        /// building the writer throws.
        /// </summary>
        internal static void Configure(bool enabled, LogLevel level, string logFile)
        {
            Settings.LogFile = logFile;
            Configure(enabled, level, new CompositeLogWriter(logFile));
        }

        internal static void Log(string message,
            [CallerMemberName] string memberName = "",
            [CallerFilePath] string sourceFilePath = "",
            [CallerLineNumber] int sourceLineNumber = 0)
        {
            Write(message + Environment.NewLine, LogLevel.Information, memberName, sourceFilePath, sourceLineNumber);
        }

        /// <summary>
        /// The message is logged at Error level. A null ex throws NullReferenceException on
        /// ToString.
        /// </summary>
        internal static void Log(Exception ex,
            [CallerMemberName] string memberName = "",
            [CallerFilePath] string sourceFilePath = "",
            [CallerLineNumber] int sourceLineNumber = 0)
        {
            Write(ex.ToString() + Environment.NewLine, LogLevel.Error, memberName, sourceFilePath, sourceLineNumber);
        }

        internal static void Error(string message,
            [CallerMemberName] string memberName = "",
            [CallerFilePath] string sourceFilePath = "",
            [CallerLineNumber] int sourceLineNumber = 0)
        {
            Write(message + Environment.NewLine, LogLevel.Error, memberName, sourceFilePath, sourceLineNumber);
        }

        internal static void Write(string message, LogLevel level, string memberName, string sourceFilePath, int sourceLineNumber)
        {
            // The sink is read once, so a concurrent Configure cannot swap it between the null
            // check and the call.
            ILogWriter writer = s_writer;
            // The comparison is numeric. At level Information, Error and Information pass while
            // Method_Entry (3) and Method_Exit (4) are dropped.
            if (writer == null || !Settings.Enable || level > Settings.Level)
            {
                return;
            }
            // Entry/exit traces are dropped here even when the configured level admits them.
            if (IgnoreDetails && level >= LogLevel.Method_Entry)
            {
                return;
            }
            // Example output: "12:03:04.567 [Error] Utilities.cs(291) GetFSProviderSourceUri:
            // ...". IgnoreDetails drops the file, line and member part.
            string text = IgnoreDetails
                ? $"{DateTime.Now:HH:mm:ss.fff} [{level}] {message}"
                : $"{DateTime.Now:HH:mm:ss.fff} [{level}] {Path.GetFileName(sourceFilePath)}({sourceLineNumber}) {memberName}: {message}";
            try
            {
                writer.Write(text);
            }
            catch (Exception)
            {
                // logging must never break the adapter
            }
        }
    }
}
