using System;

namespace ZalraNia.Contract
{
    /// <summary>
    /// The error codes of the language server's own failures.
    /// </summary>
    public enum LangServerErrorCodes
    {
        /// <summary>
        /// The code of an exception raised with a message only.
        /// </summary>
        NONE = 0,
        /// <summary>The channel to the client is not connected.</summary>
        CHANNEL_NOTCONNECTED = 1001,
        /// <summary>The stream cannot be read or written.</summary>
        INVALID_STREAM = 1002,
        /// <summary>The client closed the stream.</summary>
        STREAM_ENDED = 1003,
        /// <summary>A message is not a valid JSON-RPC request, response or notification.</summary>
        INVALID_REQUEST = 1004,
        /// <summary>A message has no valid Content-Length header.</summary>
        INVALID_HEADER = 1005
    }

    /// <summary>
    /// An error of the language server itself, with its code or the message it was raised with.
    /// </summary>
    public class OracleVSLangServerException : Exception
    {
        public LangServerErrorCodes OracleErrorCode { get; private set; }

        /// <summary>
        /// The message of the error that caused this one, if any.
        /// </summary>
        public string OriginalMessage { get; private set; }

        /// <summary>
        /// The message is the code name alone, e.g. "STREAM_ENDED".
        /// </summary>
        public OracleVSLangServerException(LangServerErrorCodes errorCode)
            : base(errorCode.ToString())
        {
            OracleErrorCode = errorCode;
            OriginalMessage = string.Empty;
        }

        /// <summary>
        /// The message reads e.g. "INVALID_HEADER: " followed by the original message.
        /// </summary>
        public OracleVSLangServerException(LangServerErrorCodes errorCode, string originalMessage)
            : base(errorCode + ": " + originalMessage)
        {
            OracleErrorCode = errorCode;
            OriginalMessage = originalMessage;
        }

        /// <summary>
        /// The original message comes first and the exception message second. The code is NONE.
        /// </summary>
        public OracleVSLangServerException(string originalMessage, string message)
            : base(message)
        {
            OracleErrorCode = LangServerErrorCodes.NONE;
            OriginalMessage = originalMessage;
        }
    }
}
