using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using OracleDevTools.ServerContracts;
using ZalraNia.Contract;
using ZalraNia.Utilities;

namespace ZalraNia.Infrastructure
{
    /// <summary>
    /// Encapsulates the communication component that handles the reading and writhing to the client.
    /// </summary>
    internal class Communicator: ICommunicator
    {  
        /// <summary>
        /// Used to forcefully stop the reader's async ListenerAsync thread,created for looping.
        /// </summary>
        private CancellationTokenSource listenerStopper = new CancellationTokenSource();
        /// <summary>
        /// Used to forcefully stop the writer's async ListenerAsync thread,created for looping.
        /// </summary>
        private CancellationTokenSource writerStopper = new CancellationTokenSource();

        private TaskManager manageReaderTask = new TaskManager("Reader  thread");
        private TaskManager manageWriterTask = new TaskManager("Writer  thread");

        /// <summary>
        /// Gets/sets the reader used to interact with the client.
        /// </summary>
        public IReader Reader { get; set; }

        /// <summary>
        /// Gets/sets the writer used to interact with the client.
        /// </summary>
        public IWriter Writer { get; set; }

        /// <summary>
        /// Gets the synchronization context available on the current thread,so that the events are captured to that
        /// synch context
        /// </summary>
        private SynchronizationContext SynchronizationContext { get; set; }

        /// <summary>
        /// Is used to indicate if the communication is connected.
        /// </summary>
        private bool isConnected;

        /// <summary>
        /// Used to update the exception that happened in the communicator component to the dispatcher component.
        /// Typically the component that has attached to this interface listens to this event.
        /// </summary>
        public event EventHandler<Exception> CommunicatorUnHandledException;
        /// <summary>
        /// Flag to indicate if it the communication channels are considered as connected.
        /// </summary>
        public bool IsChannelConnected { get { return isConnected; } }
        
        /// <summary>
        /// In case of implicit thread handling front(VSCode,NodeJs), a separate thread is spanned for creating writting of these messages.
        /// </summary>
        private BlockingCollection<MessageProp> MessagesToSendToClient;

        /// <summary>
        /// Accepts the reader and the writer that would enable the unit testing scenario where the expected reads
        /// and writes could be measured.
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="writer"></param>
        internal Communicator(IReader reader,IWriter writer)
        {
            // Reader and Writer must be set before Initialize and Start, because both call them.
            Reader = reader;
            Writer = writer;
            // The queue is unbounded, so Add never blocks and senders return as soon as a message
            // is queued. WriterAsync is the only consumer and writes the messages in the order
            // they were queued.
            MessagesToSendToClient = new BlockingCollection<MessageProp>();
        }

        /// <summary>
        /// Used to indicate if the listener started and would be raised an MessageReceived event
        /// </summary>
        public event EventHandler OnCommunicatorStarted;
        /// <summary>
        /// Used to indicate if the listener has been stopped and the ListenerAsync thread is over.
        /// </summary>
        public event EventHandler OnCommunicatorStopped;

        /// <summary>
        /// Used to indicate if a message has been received through the listener thread.
        /// </summary>
        public event EventHandler<Message> DispatchMessageReceived;

        /// <summary>
        /// Triggers the initial start of the communication channel.
        /// The listener would be triggered from here.
        /// </summary>
        public void Start()
        {
            // if this was an enhanced service based program, then the synch context would be made available if it is
            // required, NodeJs does not do this. However VSCode does
            this.manageReaderTask.Run(() => {
                SynchronizationContext = SynchronizationContext.Current;
                // When this loop ends for any reason, ListenerStopped runs, raises
                // OnCommunicatorStopped, and reports a fault if there was one.
                return this.ListenerAsync(listenerStopper.Token);
            }).ContinueWith(this.ListenerStopped);

            // The writer loop runs apart from the reader, so a slow write does not hold up
            // reading.
            this.manageWriterTask.Run(() => {
                return WriterAsync(writerStopper.Token); 
            }).ContinueWithOnFaulted(null);
        }

        /// <summary>
        /// Writes the message to the channel typically this wraps the message writes so that expections getting out can be
        /// handled.
        /// </summary>
        /// <typeparam name="TResult"></typeparam>
        /// <param name="messsageType"></param>
        /// <param name="response"></param>
        /// <param name="method"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        private async Task WriteAsync<TResult>(MessageType messsageType, TResult response, string method, string id)
        {            
            // This only queues the message; the write itself happens later on the writer task, so
            // write errors never reach this caller.
            MessagesToSendToClient.Add(new MessageProp(messsageType, response, method, id));
            await Task.CompletedTask;
        }

        /// <summary>
        /// Starts the blocking read and check if there are any patches where the
        /// communication needs to stopped.
        /// 
        /// This method will ensure that the e message Received would be raised only
        /// in the Synch context.
        /// 
        /// Parallels to the Message MessageLoop that keeps the NodeJs part alive.
        /// </summary>
        private async Task ListenerAsync(CancellationToken cancellationToken)
        {

            // This is raised on the reader task's thread before the first read.
            if (OnCommunicatorStarted != null)
            {
                OnCommunicatorStarted(this, null);
            }
            // The token is not passed to ListenAsync, so cancellation is only seen between
            // messages.
            while (!cancellationToken.IsCancellationRequested)
            {
                Message newMessage = null;
                try
                {
                    newMessage = await Reader.ListenAsync();
                }
                catch(OracleVSLangServerException e)
                {
                    Logger.Log(e);
                    //When not connected reader would through the exceptions.
                    if(e.OracleErrorCode ==  LangServerErrorCodes.STREAM_ENDED
                        || e.OracleErrorCode == LangServerErrorCodes.INVALID_STREAM)
                    {
                        // An ended or invalid stream ends the loop without a fault, so
                        // ListenerStopped raises OnCommunicatorStopped but not
                        // CommunicatorUnHandledException.
                        return;
                    }            
                    else
                    {
                        //send the error done, may be log it so that info about it is available to the consumer.
                        await this.SendEventToChannelAsync(CommunincationErrorEvent.Event, new CommunincationErrorParams()
                        {
                            Message = $"Exception Received During Reading {e.OriginalMessage}"
                        });
                    }
                }
                catch (EndOfStreamException e)
                {
                    // This is handled like STREAM_ENDED: listening stops without a fault.
                    Logger.Log(e);
                    return;
                }
                catch (Exception e)
                {
                    // Any other read error is reported to the client as an event and reading
                    // continues. newMessage stays null, so nothing is dispatched for that read.
                    Logger.Log(e);
                    await SendEventToChannelAsync(CommunincationErrorEvent.Event,new CommunincationErrorParams()
                    {
                        Message = $"Exception Received During Reading {e.Message}"
                    });
                }

                if (newMessage != null)
                { 
                    //so that subsequent in the DispatchMessageReceived catches the messages.
                    Logger.Log($"Received message of type[{MessageType.Request}] and method[{newMessage.Method}]");
                    // Handlers run synchronously on the reader task, so the next read starts only
                    // after they return.
                    this.DispatchMessageReceived?.Invoke(this,newMessage);
                }
            }
        }

        /// <summary>
        /// Sends a request to the channel,where a result could be expected.
        /// For VSCode and NodeJS the thread is not waited upon,hence the messages are taken via the 
        /// dispatcher's ContinueWith which performs further actions.
        /// </summary>
        /// <typeparam name="TParams"></typeparam>
        /// <typeparam name="TResult"></typeparam>
        /// <param name="request"></param>
        /// <param name="reqParams"></param>
        /// <param name="reqId"></param>
        /// <returns></returns>
        public async Task SendRequestToChannelAsyc<TParams,TResult>(RequestStronglyTyped<TParams,TResult> request,
            TParams reqParams,string reqId)
        {
            //let the return method decide when to return messages.
            await WriteAsync(MessageType.Request, reqParams, request.RequestedMethodName, reqId);
        }

        /// <summary>
        /// Sends the response to the client,this would need the requestId and even the methodname
        /// </summary>
        /// <typeparam name="TResult">The Result that needs to be sent to the client.</typeparam>
        /// <param name="response">The actual result that needs to be sent to the client.</param>
        /// <param name="method">The method name used to indicate the Request they have requested sent.</param>
        /// <param name="requestId">The requestId specific to the transaction sent by the client.</param>
        public async Task SendResponseToChannelAsync<TResult>(TResult response,string method,string requestId)
        {
            await WriteAsync(MessageType.Response, response, method, requestId);
        }

        /// <summary>
        /// Sends the event to the client.The event is based on the ZalraNia.Contract->Event
        /// </summary>
        /// <typeparam name="TParams">The parameters used to further define the event</typeparam>
        /// <param name="eventTo">The event instance.</param>
        /// <param name="eventParams">The instance of the event.</param>
        public async Task SendEventToChannelAsync<TParams>(EventStronglyTyped<TParams> eventTo,
            TParams eventParams)
        {
            // Events carry an empty id because the client does not answer them.
            MessagesToSendToClient.Add(new MessageProp(MessageType.Event,eventParams,eventTo.EventedMethodName,string.Empty));
            await Task.CompletedTask;
        }

        /// <summary>
        /// Sends the error response to the channel that would indicate there was a problem with the request sent by the client.
        /// </summary>
        /// <param name="method">The method against which the request was sent.</param>
        /// <param name="requestId">The requestId used to identify the request received/sent</param>
        /// <param name="error">The error information that needs to be sent to the client.</param>
        public async Task SendErrorResponseToChannelAsync(string method, string requestId, Error error)
        {
            await WriteAsync(MessageType.Error, error, method, requestId);    
        }

        /// <summary>
        /// Initializes the reader and writer for the communication to happen.
        /// </summary>
        public void Initialize()
        {
            Logger.Log("Initializing...");
            Reader.Initialize();
            Writer.Initialize();
            Logger.Log("Initialized");
            // This is set only after both Initialize calls succeed; if either throws,
            // IsChannelConnected stays false. Stop does not clear it.
            isConnected = true;
        }

        /// <summary>
        /// Invoked on an End of Communication.
        /// </summary>
        public void Stop()
        {
            //Assumes that it is connected.
            listenerStopper.Cancel();
            // Each token is cancelled before its task is stopped, so each loop sees cancellation
            // at its next check. The sources are never recreated, so after Stop a new Start would
            // find them already cancelled.
            manageReaderTask.Stop();

            writerStopper.Cancel();
            manageWriterTask.Stop();
        }

        /// <summary>
        /// Proxy method that acts has a Start continuation and the stuff that the listener needs to truly perform
        /// at the end of the MessageLoop.
        /// </summary>
        /// <param name="o"></param>
        internal void ListenerStopped(Task o)
        {
            if (OnCommunicatorStopped != null)
            {
                OnCommunicatorStopped(this, null);
            }
            // Only a faulted listener reaches CommunicatorUnHandledException, and o.Exception is
            // the AggregateException wrapping the error.
            if (o.IsFaulted)
            {
                if (CommunicatorUnHandledException != null)
                {
                    CommunicatorUnHandledException(this, o.Exception);
                }
            }
        }

        /// <summary>
        /// Executes the actual call to the Writer method so that the data is transfered to the client checking if the
        /// data need to be sent to synch or mirco-thread context.
        /// </summary>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        private async Task WriterAsync(CancellationToken cancellationToken)
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                try
                {
                    // Take blocks this thread until a message arrives or the token is cancelled.
                    // Cancellation throws OperationCanceledException, which is not caught here, so
                    // the loop ends.
                    var request = MessagesToSendToClient.Take(cancellationToken);
                    await Writer.WriteAsync(request);
                }
                catch (OracleVSLangServerException e)
                {
                    // A failed write drops that message, and the loop moves on to the next one.
                    Logger.Log(e);
                    //time to exit the write thread will happen as the cancellation token is set in stop.
                }
            }
        }
    }

    /// <summary>
    /// Is a generic parameter handling class the encalsolates the essential parameters for writing a message.
    /// </summary>
    public class MessageProp
    {
            public MessageType messsageType;
            public object payLoad;
            public string method;
            public string id;
        internal MessageProp(MessageType msgType, object result, string methodName, string msgId)
        {
            messsageType = msgType;
            payLoad = result;
            method = methodName;
            id = msgId;
        }
       
    }
}
