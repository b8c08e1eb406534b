using Newtonsoft.Json;
using QuaveVel.DebugAdapterProtocol.Types;

namespace QuaveVel.DebugAdapterProtocol.Protocol
{
    /// <summary>
    /// Base class of requests, responses, and events.
    /// </summary>
    public abstract class ProtocolMessage
    {
        // Sequence number of the message; set by the sender when the message is written.
        [JsonProperty(Order = -3)]
        public int seq;
        // Message type: 'request', 'response' or 'event'.
        [JsonProperty(Order = -2)]
        public string type;

        protected ProtocolMessage(string typ)
        {
            type = typ;
        }

        /// <summary>
        /// This overload is for messages whose seq is already known, such as requests built from
        /// received data.
        /// </summary>
        protected ProtocolMessage(string typ, int sq)
        {
            type = typ;
            seq = sq;
        }
    }

    /// <summary>
    /// Base class of the arguments of the requests.
    /// </summary>
    public class RequestArguments
    {
    }

    /// <summary>
    /// Base class of the bodies of the responses.
    /// </summary>
    public class ResponseBody
    {
    }

    /// <summary>
    /// Base class of the bodies of the events.
    /// </summary>
    public class EventBody
    {
    }

    /// <summary>
    /// A client or debug adapter initiated request.
    /// </summary>
    public abstract class Request : ProtocolMessage
    {
        // The command to execute.
        public string command;

        // Object containing arguments for the command.
        [JsonProperty("arguments")]
        public virtual RequestArguments Arguments { get; set; }

        /// <summary>
        /// seq stays 0 here; the sender fills it in when the message is written.
        /// </summary>
        protected Request(string cmd, RequestArguments args) : base("request")
        {
            command = cmd;
            Arguments = args;
        }

        /// <summary>
        /// The given seq becomes the request's sequence number, which responses echo back as
        /// request_seq.
        /// </summary>
        protected Request(int sq, string cmd, RequestArguments args) : base("request", sq)
        {
            command = cmd;
            Arguments = args;
        }

        /// <summary>
        /// Runs the request on the processor and returns the response to send.
        /// </summary>
        internal abstract Response ProcessAndCreateResponse(IDebugRequestsProcessor ctx);

        /// <summary>
        /// Runs what has to follow the response (events the protocol orders after it).
        /// </summary>
        internal abstract void PostProcessMessageActions(IDebugRequestsProcessor ctx);
    }

    /// <summary>
    /// Response for a request.
    /// </summary>
    public class Response : ProtocolMessage
    {
        // Outcome of the request.
        public bool success;
        // The error message when success is false.
        public string message;
        // Sequence number of the corresponding request.
        public int request_seq;
        // The command requested.
        public string command;
        // Contains request result if success is true and optional error details if success is false.
        public object body;

        /// <summary>
        /// This copies the request's seq into request_seq and its command, so the client can pair
        /// the response with its request.
        /// </summary>
        public Response(Request req) : this(req.seq, req.command)
        {
        }

        /// <summary>
        /// A response starts as successful; only Fail changes that.
        /// </summary>
        public Response(int requestSeq, string cmd) : base("response")
        {
            success = true;
            request_seq = requestSeq;
            command = cmd;
        }

        /// <summary>
        /// A null body is allowed and clears any body set before.
        /// </summary>
        public void Succeed(ResponseBody bdy = null)
        {
            success = true;
            body = bdy;
        }

        /// <summary>
        /// With a null error the body is cleared, but message is still set.
        /// </summary>
        public void Fail(string msg, Message error)
        {
            success = false;
            message = msg;
            body = error == null ? null : new ErrorResponseBody() { error = error };
        }
    }

    /// <summary>
    /// Body of an error response.
    /// </summary>
    public class ErrorResponseBody : ResponseBody
    {
        public Message error;
    }

    /// <summary>
    /// A debug adapter initiated event.
    /// </summary>
    public class Event : ProtocolMessage
    {
        // Type of event.
        [JsonProperty("event")]
        public string eventType;
        // Event-specific information.
        public EventBody body;

        /// <summary>
        /// eventType is written as the JSON property "event".
        /// </summary>
        public Event(string type, EventBody bdy = null) : base("event")
        {
            eventType = type;
            body = bdy;
        }
    }
}
