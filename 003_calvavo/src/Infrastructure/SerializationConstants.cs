namespace ZalraNia.Infrastructure
{
    public class SerializationConstants
    {
        // Header Names
        public const string JsonRPC = "jsonrpc";
        // Header Values
        public const string JsonRPCVersion = "2.0";
        // Message Fields
        public const string MessageId = "id";
        /// <summary>
        /// These are the standard JSON-RPC 2.0 member names, which the serializer uses for both
        /// reading and writing.
        /// </summary>
        public const string MessageMethod = "method";
        public const string MessageParams = "params";
        public const string MessageError = "error";
        public const string MessageResult = "result";

        // ODT specefic changes

        // Additional hader for ODT
        public const string StrMsgType = "type";
        // Request message type value.
        public const string StrMsgRequest = "request";
        // Event messgae type value
        public const string StrMsgEvent = "event";
        // response message type values
        public const string StrMsgResponse = "response";
        /// <summary>
        /// Added to every serialized response, carrying "true" or "false" as a string.
        /// </summary>
        public const string StrMsgSuccess = "success";
    }
}
