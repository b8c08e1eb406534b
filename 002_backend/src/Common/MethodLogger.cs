using System;
using System.Runtime.CompilerServices;

namespace QuaveVel.Common
{
    /// <summary>
    /// MethodLogger 
    /// This is used to auto-trace method entry and exit
    /// Simply declare a using block and this will auto write on entry and exit
    /// </summary>
    internal class MethodLogger : IDisposable
    {
        private readonly string _message;
        private readonly string _memberName;
        private readonly string _sourceFilePath;
        private readonly int _sourceLineNumber;

        /// <summary>
        /// The caller attributes let the compiler fill in the calling member, file and line, so
        /// callers pass only the message.
        /// </summary>
        internal MethodLogger(string message,
            [CallerMemberName] string memberName = "",
            [CallerFilePath] string sourceFilePath = "",
            [CallerLineNumber] int sourceLineNumber = 0)
        {
            _message = message;
            _memberName = memberName;
            _sourceFilePath = sourceFilePath;
            _sourceLineNumber = sourceLineNumber;

            Logger.Write("Begin - " + _message + Environment.NewLine,
                LogLevel.Method_Entry, _memberName, _sourceFilePath, _sourceLineNumber);
        }

        /// <summary>
        /// Logs the exit with the same caller details captured at construction, so the entry and
        /// exit lines match.
        /// </summary>
        public void Dispose()
        {
            Logger.Write("End - " + _message + Environment.NewLine, LogLevel.Method_Exit, _memberName,
                _sourceFilePath, _sourceLineNumber);
        }
    }
}
