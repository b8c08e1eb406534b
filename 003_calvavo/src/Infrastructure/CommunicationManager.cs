using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using OracleDevTools.ServerContracts;
using ZalraNia.Contract;

namespace ZalraNia.Infrastructure
{
    /// <summary>
    /// Serves as an interface to handle communication between the server and client.
    /// </summary>
    public class CommunicationManager : ICommunicationManager
    {
        /// <summary>
        /// A lookup table to store the message id(the Id used for sending a response,assigned by the dispatcher) 
        /// against a particular TaskCompletionSource that has a threadId waiting state on it(Async threadState).
        /// </summary>
        private readonly Dictionary<string, TaskCompletionSource<Message>> waitingRequests = new Dictionary<string, TaskCompletionSource<Message>>();

        /// <summary>
        /// It is incremented before use, so ids start at "1" and count up for the life of this
        /// instance without being reset.
        /// </summary>
        private int messageIdToUse;

        /// <summary>
        /// The MySyncHandler is captured using SynchronizationContext of the OracleAddinServer thread.
        /// </summary>
        private readonly SynchronizationContext MySynchronizationContext;
        /// <summary>
        /// Used to preserve the threadState through the pump thread process.
        /// </summary>
        private TaskCompletionSource<bool> heartbeat;
        /// <summary>
        /// Gets the reference to the dispatcher object which would be initiating the communication 
        /// between the client and the server.
        /// </summary>
        public IDispatcher Dispatcher { get; set; }

        private ICommunicator communicatorComponent;

        /// <summary>
        /// Used to check if the Initialize has been exercised so as to avoid re-entry on the Initialize flow.
        /// 
        /// </summary>
        private bool Initialized { get; set; }

        /// <summary>
        /// Used to check if the Start has been exercised so as to avoid re-entry on the Start flow.
        /// 
        /// </summary>
        private bool Started { get; set; }

        public CommunicationManager(ICommunicator communicator)
        {
            this.communicatorComponent = communicator;
            // This is captured on the constructing thread and is null when that thread has no
            // context.
            MySynchronizationContext = SynchronizationContext.Current;
        }

        /// <summary>
        /// Initializes the dispatcher object and with the handler which receives the 
        /// response message from the client after sending an explicit request to the client.
        /// </summary>
        public void Initialize()
        {
            // Each call builds a new Dispatcher. Initialize must run before StartAsync and the
            // Add*Handler methods, which all use Dispatcher.
            this.Dispatcher = new Dispatcher(this.communicatorComponent);
            this.Dispatcher.Initialize();
            this.Dispatcher.SetResponseHandler(this.HandleResponse);
            this.Dispatcher.DispatcherUnHandledException += this.Dispatcher_UnhandledException;
            Initialized = true;
        }

        /// <summary>
        /// Inserts the received response from the client, against the requestId from the client.
        /// </summary>
        /// <param name="respMessage">The response received from the client.</param>
        private void HandleResponse(Message respMessage)
        {
            TaskCompletionSource<Message> waitWithResult;
            // A response whose id matches no waiting entry is ignored, for example the answer to a
            // request sent with wait false.
            if (waitingRequests.TryGetValue(respMessage.Id, out waitWithResult))
            {
                waitWithResult.SetResult(respMessage);
                // The entry is removed after completion, so a second response with the same id
                // finds nothing and is ignored.
                waitingRequests.Remove(respMessage.Id);
            }
        }


        /// <summary>
        /// Asynchronously starts the dispatchers and communicator for listening and sending responses.
        /// </summary>
        public async Task StartAsync()
        {
            // Started is set only after Connected completes, so a second call made while the first
            // is still awaiting runs the start sequence again.
            if (!Started)
            {
                // The hooks run in this order: Starting, then Dispatcher.Start, then Connected.
                await Starting();
                Logger.Log("Communication Channels Starting...");
                this.Dispatcher.Start();
                await Connected();
                Started = true;
                Logger.Log("Communication Channels Started..");
            }
        }

        /// <summary>
        /// An infinite wait blocking all incoming calls made to the server.
        /// The thread count is preserved by the help of the <seealso cref="heartbeat"/>
        /// so that the states retain and the pending responses would be 
        /// returned.
        /// 
        /// The pumpThread is used to clean-up any unnecessary objects created by the
        /// main thread and once this flow is triggered, the main thread would be 
        /// returned to the Proc for subsequent requests and meantime this thread waits
        /// until an end signal is received through the heartbeat flag.
        /// This served the purpose as with a few IDEs(SQL DEV) that would trigger an 
        /// immediate reinitialize, would exercise a clean-up method and would subsequent
        /// the Proc would be considered as closed wth a two way pipe.
        /// </summary>
        internal void KeepThreadAlive()
        {
            heartbeat = new TaskCompletionSource<bool>();
            // This blocks the calling thread until StopAsync completes heartbeat or
            // Dispatcher_UnhandledException faults it. In the fault case Wait throws an
            // AggregateException wrapping that error.
            heartbeat.Task.Wait();
        }

        /// <summary>
        /// Triggered on a window shutdown cycle which gently stops the communication from this side.
        /// </summary>
        public async Task StopAsync()
        {
            Logger.Log("Stopping the guy...");
            if (Started)
            {
                // Started is cleared before the awaits, so a second StopAsync call returns at
                // once.
                Started = false;
                await Stopping();
                Logger.Log("Communication Channels Stopping...");
                try
                {                    
                    this.Dispatcher.Stop();
                    if (heartbeat != null)
                    {
                        // This releases the thread blocked in KeepThreadAlive.
                        heartbeat.SetResult(true);
                    }
                }
                catch (Exception e)
                {
                    Logger.Log(e);
                    // This wakes the thread in KeepThreadAlive with the same error, and the error
                    // is then rethrown to this caller.
                    heartbeat?.SetException(e);
                    throw;
                }
                Logger.Log("Communication Channels Stopping...");
            }           
        }

        /// <summary>
        /// Sends the request to the client against the Dispatched method name in from the Server
        /// component after triggering a request.
        /// </summary>
        /// <typeparam name="TParams">Typically the request objects are used to send requests to the client.</typeparam>
        /// <typeparam name="TResult">The request might receive back with a result.</typeparam>
        /// <param name="request"> The request object that would be sent to the client.</param>
        /// <param name="parameters">The arguments for the request.</param>
        /// <returns></returns>
        public Task<TResult> SendRequestToChannel<TParams,TResult>(RequestStronglyTyped<TParams, TResult> request, TParams parameters)
        {                   
            // This always waits for the client's response.
            return SendRequestToChannelAsync(request, parameters, true);
        }

        /// <summary>
        /// Sends the request to the client against the Dispatched method name in from the Server.
        /// </summary>
        /// <typeparam name="TParams">Typically the request objects are used to send requests to the client.</typeparam>
        /// <typeparam name="TResult">The request might receive back with a result.</typeparam>
        /// <param name="request">The request object that would be sent to the client.</param>
        /// <param name="parameters">The arguments for the request.</param>
        /// <param name="wait">Flag used to indicate if a response is expected for the request.</param>
        /// <returns></returns>
        public async Task<TResult> SendRequestToChannelAsync<TParams,TResult>(RequestStronglyTyped<TParams,TResult> request, TParams parameters,
            bool wait)
        {
            // The check runs before an id is taken, so a failed call consumes no id and leaves no
            // waiting entry.
            if (!communicatorComponent.IsChannelConnected)
            {
                throw new OracleVSLangServerException(LangServerErrorCodes.CHANNEL_NOTCONNECTED);
            }            

            messageIdToUse++;
            var messageId = messageIdToUse;

            TaskCompletionSource<Message> waitForResult = null; 
            
            if (wait)
            {
                waitForResult = new TaskCompletionSource<Message>();
                // The entry is registered before sending, so a fast response cannot arrive before
                // its entry exists. The key is the id's decimal string, which HandleResponse
                // matches against Message.Id.
                waitingRequests.Add(messageId.ToString(), waitForResult);
            }


            await communicatorComponent.SendRequestToChannelAsyc(request, parameters, messageId.ToString());

            if(waitForResult != null)
            {
                // There is no timeout: this await finishes only when a response with this id
                // passes through HandleResponse.
                var response = await waitForResult.Task;
                // A null payload, such as the answer to ShutdownRequest, yields default(TResult),
                // for example null for a class or 0 for an int.
                var result = response.PayLoad == null ? default(TResult) : response.PayLoad.ToObject<TResult>();
                return result;
            }
            // With wait false no response is read, and default(TResult) is returned as soon as the
            // message is handed to the communicator.
            return default(TResult);
        }

        /// <summary>
        /// Sends the event to the client against the Dispatched method name in from the Server.
        /// </summary>
        /// <typeparam name="TParams"></typeparam>
        /// <param name="eventRaised">The event that needs to be thrown to the channel.</param>
        /// <param name="parameters">The parameters with which this event should be triggered.</param>
        /// <returns></returns>
        public async Task SendEventToChannelAsync<TParams>(EventStronglyTyped<TParams> eventRaised,
            TParams parameters)
        {
            try
            {
                if (!communicatorComponent.IsChannelConnected)
                {
                    throw new OracleVSLangServerException(LangServerErrorCodes.CHANNEL_NOTCONNECTED);
                }
                await communicatorComponent.SendEventToChannelAsync(eventRaised, parameters);
            }
            catch(Exception e)
            {            
                Logger.Log(e);
                throw;
            }
        }

        /// <summary>
        /// Adds a request hander which would be handled by the Dispatcher dictionary.
        /// </summary>
        /// <typeparam name="TArguments"></typeparam>
        /// <typeparam name="TResult"></typeparam>
        /// <param name="request">The request object that identifies this request and receives requests from the client.</param>
        /// <param name="handler">The handler that would exercised on receiving the request on the request object.</param>
        /// <param name="replaceRequest">Flag used to indicate if the request should be overriden if it has already been added to the dictionary.</param>
        public void AddRequestHandler<TArguments, TResult>(RequestStronglyTyped<TArguments, TResult> request,
            Func<IContext<TResult>, TArguments, Task<TResult>> handler, bool replaceRequest = true, bool isParallelProcessingSupported = true)
        {
            this.Dispatcher.AddRequestHandler(request, handler, replaceRequest);
        }

        /// <summary>
        /// Adds an event listener that would be spotted by the Dispatcher dictionary.
        /// </summary>
        /// <typeparam name="TParams"></typeparam>
        /// <param name="eventtoAdd">The event object that identifies this event and receive events sent by the client.</param>
        /// <param name="handler">The handler that would exercised on receiving the request on the event object.</param>
        /// <param name="replaceEvent">Flag used to indicate if the event should be overriden if it has already been added to the dictionary.</param>
        public void AddEventListenerHandler<TParams>(EventStronglyTyped<TParams> eventtoAdd,
            Func<IContext,TParams,Task> handler, bool replaceEvent = true)
        {
            this.Dispatcher.AddEventListener(eventtoAdd, handler, replaceEvent);
        }

        #region Overriden methods
        /// <summary>
        /// These are hooks for subclasses, and the defaults complete at once.
        /// </summary>
        protected virtual Task Starting()
        {
            return Task.FromResult(true);
        }
        protected virtual Task Connected()
        {
            return Task.FromResult(true);
        }
        protected virtual Task Stopping()
        {
            return Task.FromResult(true);
        }
        #endregion
        /// <summary>
        /// A safety ring for avoiding unhandled exceptions or handled exceptions that would cause a momentary
        /// less pause with the dispatcher.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Dispatcher_UnhandledException(object sender, Exception e)
        {
            // If a thread is parked in KeepThreadAlive, the error is delivered there by faulting
            // heartbeat. Otherwise it is rethrown on the captured context, and with neither the
            // error is dropped.
            if (heartbeat != null)
            {
                heartbeat.SetException(e);                
            }
            else if(MySynchronizationContext != null)
            {
                // Throwing inside the posted callback raises the error on the context's thread
                // instead of the dispatcher's.
                MySynchronizationContext.Post((o) => { throw e; }, null);
            }
        }
        
    }
}
