using System.Collections.Concurrent;
using Newtonsoft.Json.Linq;

namespace ZalraNia.Contract
{
    /// <summary>
    /// The kinds of JSON-RPC messages exchanged with the client.
    /// </summary>
    public enum MessageType
    {
        Request,
        Response,
        Event,
        Error
    }

    /// <summary>
    /// The wire formats a serializer can be asked for.
    /// </summary>
    public enum MessageFormat
    {
        JSON
    }

    /// <summary>
    /// The transports the server can talk over.
    /// </summary>
    public enum TransportType
    {
        STD
    }

    /// <summary>
    /// A message read from or written to the channel.
    /// </summary>
    public class Message
    {
        public MessageType Type { get; set; }

        /// <summary>
        /// The request id; empty for events.
        /// </summary>
        public string Id { get; set; }

        public string Method { get; set; }

        /// <summary>
        /// The params of a request or event, or the result of a response.
        /// </summary>
        public JToken PayLoad { get; set; }

        /// <summary>
        /// The error of a failed response.
        /// </summary>
        public JToken Error { get; set; }
    }

    /// <summary>
    /// Builds the messages read from the channel.
    /// </summary>
    public static class MessageFactory
    {
        public static Message Create(MessageType type, string id, string method, JToken payLoad)
        {
            if (type == MessageType.Error)
            {
                // For an error the token goes to Error and PayLoad stays null. Readers must check
                // Type before reading PayLoad.
                return new Message() { Type = type, Id = id, Method = method, Error = payLoad };
            }
            // a message without params (shutdown, exit) reads as JSON null, so its handler gets default arguments
            return new Message() { Type = type, Id = id, Method = method, PayLoad = payLoad ?? JValue.CreateNull() };
        }
    }

    /// <summary>
    /// The error sent back in the response of a failed request.
    /// </summary>
    public class Error
    {
        public int Code { get; set; }

        public string Message { get; set; }
    }

    /// <summary>
    /// A request the client or the server can send, keyed by its method name.
    /// </summary>
    public class RequestStronglyTyped<TParams, TResult>
    {
        /// <summary>
        /// Static per closed generic type: one instance per method name for each TParams/TResult
        /// pair. The same name with other types gives a separate instance.
        /// </summary>
        private static readonly ConcurrentDictionary<string, RequestStronglyTyped<TParams, TResult>> instances =
            new ConcurrentDictionary<string, RequestStronglyTyped<TParams, TResult>>();

        /// <summary>
        /// The method name the Dispatcher keys the request handler on.
        /// </summary>
        public string RequestedMethodName { get; private set; }

        public static RequestStronglyTyped<TParams, TResult> GetInstance(string methodName)
        {
            // Under a race the factory may run more than once, but every caller gets the one
            // instance stored.
            return instances.GetOrAdd(methodName, name => new RequestStronglyTyped<TParams, TResult>() { RequestedMethodName = name });
        }
    }

    /// <summary>
    /// An event (notification) the client or the server can send, keyed by its method name.
    /// </summary>
    public class EventStronglyTyped<TParams>
    {
        private static readonly ConcurrentDictionary<string, EventStronglyTyped<TParams>> instances =
            new ConcurrentDictionary<string, EventStronglyTyped<TParams>>();

        /// <summary>
        /// The method name the Dispatcher keys the event handler on.
        /// </summary>
        public string EventedMethodName { get; private set; }

        public static EventStronglyTyped<TParams> GetInstance(string methodName)
        {
            // As with requests, all callers with the same name and TParams share one instance.
            return instances.GetOrAdd(methodName, name => new EventStronglyTyped<TParams>() { EventedMethodName = name });
        }
    }
}

namespace OracleDevTools.ServerContracts
{
    using ZalraNia.Contract;

    /// <summary>
    /// Sent to the client when a message could not be read from the channel.
    /// </summary>
    public class CommunincationErrorEvent
    {
        /// <summary>
        /// Client handlers listen for this method name.
        /// </summary>
        public static readonly EventStronglyTyped<CommunincationErrorParams> Event =
            EventStronglyTyped<CommunincationErrorParams>.GetInstance("communication/error");
    }

    public class CommunincationErrorParams
    {
        public string Message { get; set; }
    }
}
