using System;
using System.IO;
using System.Runtime.CompilerServices;
using ZalraNia.Contract;

namespace ZalraNia.Infrastructure
{
    /// <summary>
    /// Writes the server log where the command line says (-EnableLogging, -LogLevel, -LogFile):
    /// to the log file, or to standard error when no file is given (standard output carries the protocol).
    /// </summary>
    internal static class Logger
    {
        /// <summary>
        /// Serialises both the writing of lines and the swapping of writer across threads.
        /// </summary>
        private static readonly object writeLock = new object();
        private static string openedFile;
        private static TextWriter writer;

        public static void Log(string message, string method = null, string file = null, int line = 0)
        {
            Write(LogLevel.Information, message, method, file, line);
        }

        public static void Log(Exception exception, string method = null, string file = null, int line = 0)
        {
            Write(LogLevel.Error, exception?.ToString(), method, file, line);
        }

        public static void Warning(string message, string method = null, string file = null, int line = 0)
        {
            Write(LogLevel.Warning, message, method, file, line);
        }

        public static void Error(string message, string method = null, string file = null, int line = 0)
        {
            Write(LogLevel.Error, message, method, file, line);
        }

        private static void Write(LogLevel level, string message, string method, string file, int line)
        {
            // Settings are read on every call, so a change of level or file applies from the next
            // line.
            OracleLangServerLoggingSettings settings = ServerConfig.Instance.Logging;
            // A line is written only when its level is not greater than the configured level, in
            // the order of the LogLevel values.
            if (!settings.Enable || level > settings.Level)
            {
                return;
            }
            string where = method == null ? string.Empty : $" [{method}{(file == null ? string.Empty : " " + file)}{(line > 0 ? ":" + line : string.Empty)}]";
            string text = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {level}{where} {message}";
            lock (writeLock)
            {
                try
                {
                    GetWriter(settings.LogFile).WriteLine(text);
                }
                catch (Exception)
                {
                    // the log must never stop the server
                }
            }
        }

        /// <summary>
        /// The writer is reopened only when the configured file changes. The previous file writer
        /// is disposed, but standard error never is.
        /// </summary>
        private static TextWriter GetWriter(string logFile)
        {
            if (writer == null || openedFile != logFile)
            {
                if (writer != null && writer != Console.Error)
                {
                    writer.Dispose();
                }
                // A null or empty file name means standard error. A file is opened for appending,
                // and AutoFlush sends each line to it without an explicit flush.
                writer = string.IsNullOrEmpty(logFile) ? Console.Error : new StreamWriter(logFile, true) { AutoFlush = true };
                openedFile = logFile;
            }
            return writer;
        }
    }

    /// <summary>
    /// Where a log line comes from, filled in by the compiler at the call site.
    /// </summary>
    internal static class StackTraceUtility
    {
        public static string CurrentMethodName([CallerMemberName] string methodName = "")
        {
            return methodName;
        }

        public static string CurrentFileName([CallerFilePath] string filePath = "")
        {
            // Only the file name is kept; the directory of the source path is dropped.
            return Path.GetFileName(filePath);
        }

        public static int CurrentLineNumber([CallerLineNumber] int lineNumber = 0)
        {
            return lineNumber;
        }
    }
}
