/*
 * Collects the fixed error message texts used when reading and writing debug adapter messages,
 * managing its ring buffer, setting breakpoints and starting the database debugger, so callers
 * share one wording per failure.
 */
namespace QuaveVel.Common
{
    internal static class ErrorStrings
    {
        /// <summary>
        /// Each CR and LF message names the line-ending sequence the input reader had already seen
        /// when the unexpected CR or LF arrived.
        /// </summary>
        internal static string DAPReaderCRAfterCR = "Error reading message input: CR after another CR";
        /// <summary>
        /// The doubled backslash in the literal puts a single backslash in the text, so the message
        /// reads CR\LF\CR.
        /// </summary>
        internal static string DAPReaderCRAfterCRLFCR = "Error reading message input: CR after another CR\\LF\\CR sequence";
        internal static string DAPReaderLFAfterLF = "Error reading message input: LF after another LF";
        internal static string DAPReaderCRAfterCRLFCRLF = "Error reading message input: CR after another CR\\LF\\CR\\LF sequence";
        internal static string DAPReaderLFAfterCRLFCRLF = "Error reading message input: LF after another CR\\LF\\CR\\LF sequence";
        internal static string DAPReaderLFWithoutCR = "Error reading message input: LF without a previous CR";
        internal static string DAPReaderStreamNoReading = "Error in message Deserializer - the passed stream must support reading";
        internal static string DAPWriterStreamNoWriting = "Error in message Serializer - the passed stream must support writing";
        internal static string DAPRingBufferOverflow = "Error on reading DAP message - Buffer overflow";
        internal static string DAPRingBufferUnderflow = "Error on reading DAP message - Buffer underflow";
        internal static string DASourceNotInitialized = "Error on setting breakpoints, DASource not initilized.";
        internal static string DBServerHandshakeFailed = "Could not start PL/SQL Debugger - DB Server handshake failed";
        internal static string DBServerVMFailedToStart = "Could not start PL/SQL Debugger - DB Server VM failed to start";

    }

}
