using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using ZalraNia.Infrastructure;

namespace ZalraNia.Contract
{
    /// <summary>
    /// The context a request or event handler answers through.
    /// </summary>
    public interface IContext
    {
        /// <summary>
        /// Sends the exception back as the error response of the request.
        /// </summary>
        Task SendExceptionAsync(Exception ex);
    }

    /// <summary>
    /// The context of a request whose response carries a <typeparamref name="TResult"/>.
    /// </summary>
    public interface IContext<TResult> : IContext
    {
        Task SendResultAsync(TResult result);
    }

    /// <summary>
    /// Turns messages into the wire format and back.
    /// </summary>
    public interface ISerializer
    {
        string Serialize(Message message);

        Message Deserialize(string msg);

        JToken ToJToken<TResult>(TResult payLoad);
    }

    /// <summary>
    /// Reads the messages the client sends.
    /// </summary>
    public interface IReader
    {
        void Initialize();

        /// <summary>
        /// Waits for the next message from the client.
        /// </summary>
        Task<Message> ListenAsync();
    }

    /// <summary>
    /// Writes the messages to the client.
    /// </summary>
    public interface IWriter
    {
        void Initialize();

        Task WriteAsync(MessageProp message);
    }

    /// <summary>
    /// Reads from and writes to the client over a reader and a writer.
    /// </summary>
    public interface ICommunicator
    {
        event EventHandler<Exception> CommunicatorUnHandledException;
        event EventHandler OnCommunicatorStarted;
        event EventHandler OnCommunicatorStopped;
        event EventHandler<Message> DispatchMessageReceived;

        bool IsChannelConnected { get; }

        void Initialize();

        void Start();

        void Stop();

        Task SendRequestToChannelAsyc<TParams, TResult>(RequestStronglyTyped<TParams, TResult> request, TParams reqParams, string reqId);

        Task SendResponseToChannelAsync<TResult>(TResult response, string method, string requestId);

        Task SendEventToChannelAsync<TParams>(EventStronglyTyped<TParams> eventTo, TParams eventParams);

        Task SendErrorResponseToChannelAsync(string method, string requestId, Error error);
    }

    /// <summary>
    /// Routes the messages received to the handlers registered by method name.
    /// </summary>
    public interface IDispatcher
    {
        event EventHandler<Exception> DispatcherUnHandledException;

        void Initialize();

        void Start();

        void Stop();

        void SetResponseHandler(Action<Message> responseHandler);

        /// <summary>
        /// replaceMethod decides whether a handler already registered for the same method name is
        /// replaced.
        /// </summary>
        void AddRequestHandler<TArguments, TResult>(RequestStronglyTyped<TArguments, TResult> request,
            Func<IContext<TResult>, TArguments, Task<TResult>> handler, bool replaceMethod);

        /// <summary>
        /// replaceEvent decides whether a listener already registered for the same method name is
        /// replaced.
        /// </summary>
        void AddEventListener<TArguments>(EventStronglyTyped<TArguments> eventRaised,
            Func<IContext, TArguments, Task> handler, bool replaceEvent);
    }

    /// <summary>
    /// Sends events to the client.
    /// </summary>
    public interface IEventSender
    {
        Task SendEventToChannelAsync<TParams>(EventStronglyTyped<TParams> eventRaised, TParams parameters);
    }

    /// <summary>
    /// What the services see of the communication: handler registration and messages to the client.
    /// </summary>
    public interface ICommunicationManager : IEventSender
    {
        /// <summary>
        /// Stops the communication and releases the thread kept alive for it.
        /// </summary>
        Task StopAsync();

        /// <param name="isParallelProcessingSupported">Handlers always run in parallel: the Dispatcher does not wait for one to end before the next.</param>
        void AddRequestHandler<TArguments, TResult>(RequestStronglyTyped<TArguments, TResult> request,
            Func<IContext<TResult>, TArguments, Task<TResult>> handler, bool replaceRequest = true, bool isParallelProcessingSupported = true);

        void AddEventListenerHandler<TParams>(EventStronglyTyped<TParams> eventtoAdd,
            Func<IContext, TParams, Task> handler, bool replaceEvent = true);
    }

    /// <summary>
    /// A service of the language server: registers its handlers when initialised.
    /// </summary>
    public abstract class IHostedService
    {
        /// <summary>
        /// Where a service registers its request handlers and event listeners with the manager.
        /// </summary>
        public abstract void Initialize(ICommunicationManager hostingProvider);
    }

    /// <summary>
    /// Holds the hosted services so that they can find each other.
    /// </summary>
    public interface IServiceRegistry
    {
        void RegisterService(IHostedService service);

        /// <summary>
        /// The registered service of type T.
        /// </summary>
        T GetService<T>() where T : class;
    }

    /// <summary>
    /// Takes the command line arguments of the server.
    /// </summary>
    public interface IInputProvider
    {
    }

    /// <summary>
    /// Direction as seen from this server: STD_IN is read from, STD_OUT is written to.
    /// </summary>
    public enum StreamType
    {
        STD_IN,
        STD_OUT
    }

    /// <summary>
    /// Names a stream to open: the standard input or output of this process, or of <see cref="Process"/> when set.
    /// </summary>
    public class StreamInfo
    {
        public StreamType StreamType { get; set; }

        public Process Process { get; set; }

        public Stream OpenStream()
        {
            if (StreamType == StreamType.STD_IN)
            {
                // For a child process the directions cross: this side reads what the process
                // writes and writes what it reads. The process must have been started with its
                // standard streams redirected, or these properties throw.
                return Process == null ? Console.OpenStandardInput() : Process.StandardOutput.BaseStream;
            }
            return Process == null ? Console.OpenStandardOutput() : Process.StandardInput.BaseStream;
        }
    }
}
