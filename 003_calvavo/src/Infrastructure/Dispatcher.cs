/*
 * Routes each message received from a communicator to a handler chosen by message type and method
 * name. Start subscribes to the communicator's started and stopped notifications; the message and
 * exception subscriptions are added only once it reports started, and all of them are removed when
 * it reports stopped. DispatchAsync hands responses to a single response callback and looks up
 * requests and events in two dictionaries keyed by method name. AddRequestHandler and
 * AddEventListener fill those dictionaries with wrappers that convert the payload, build a context
 * around the communicator and call the typed handler.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ZalraNia.Contract;

namespace ZalraNia.Infrastructure
{
    internal class Dispatcher : IDispatcher
    {
        /// <summary>
        /// Raised with the communicator's sender and exception whenever the communicator reports an
        /// unhandled exception while its subscription is active.
        /// </summary>
        public event EventHandler<Exception> DispatcherUnHandledException;

        public ICommunicator CommunicatorComponent { get; }

        /// <summary>
        /// Set by the first Initialize call, so later calls skip initializing the communicator
        /// again.
        /// </summary>
        public bool Initialized { get; private set; }

        /// <summary>
        /// The only target for Response messages; SetResponseHandler replaces it, and while it is
        /// null responses are consumed with no action.
        /// </summary>
        Action<Message> responseHandler = null;

        /// <summary>
        /// One processor per method name, so adding a name that already exists throws from
        /// Dictionary.Add unless replacement was requested.
        /// </summary>
        internal Dictionary<string, Func<Message, Task>> requestProcessors = new Dictionary<string, Func<Message, Task>>();
        internal Dictionary<string, Func<Message, Task>> eventHandlers = new Dictionary<string, Func<Message, Task>>();

        public Dispatcher(ICommunicator communicator)
        {
            CommunicatorComponent = communicator;
        }

        public void SetResponseHandler(Action<Message> responseHandler)
        {
            this.responseHandler = responseHandler;
        }
        /// <summary>
        /// Returns null for an unregistered name, which DispatchAsync treats as "no handler" and
        /// only logs.
        /// </summary>
        public Func<Message, Task> GetRequestHandler(string operation)
        {
            if(requestProcessors.ContainsKey(operation))
            {
                return requestProcessors[operation];
            }
            return null;
        }

        public Func<Message, Task> GetEventHandler(string operation)
        {
            if (eventHandlers.ContainsKey(operation))
            {
                return eventHandlers[operation];
            }
            return null;
        }

        public void Initialize()
        {
            if(!Initialized)
            {
                Logger.Log("Initializing Dispatcher ...");

                CommunicatorComponent.Initialize();

                Initialized = true;

                Logger.Log("Initialized Dispatcher.");
            }
        }

        public void Start()
        {
            Logger.Log("Starting Dispatcher ...");

            // Subscribed before calling Start so that a started notification raised during Start
            // still reaches this dispatcher.
            CommunicatorComponent.OnCommunicatorStopped += Communicator_onCommunicatorStopped;
            CommunicatorComponent.OnCommunicatorStarted += Communicator_onCommunicatorStarted;

            CommunicatorComponent.Start();

            Logger.Log("Started Dispatcher.");
        }

        private void Communicator_onCommunicatorStarted(object sender, EventArgs e)
        {
            // Message and exception subscriptions are wired only after the communicator reports it
            // has started.
            CommunicatorComponent.DispatchMessageReceived += Reader_onMessageReceived;
            CommunicatorComponent.CommunicatorUnHandledException += Communicator_UnHandledException;
        }

        internal void Communicator_UnHandledException(object sender, Exception e)
        {
            DispatcherUnHandledException?.Invoke(sender, e);
        }

        private void Communicator_onCommunicatorStopped(object sender, EventArgs e)
        {
            // Removes all four subscriptions, including the lifecycle ones, so the next Start call
            // subscribes them again.
            CommunicatorComponent.OnCommunicatorStarted -= Communicator_onCommunicatorStarted;
            CommunicatorComponent.DispatchMessageReceived -= Reader_onMessageReceived;
            CommunicatorComponent.CommunicatorUnHandledException -= Communicator_UnHandledException;
            CommunicatorComponent.OnCommunicatorStopped -= Communicator_onCommunicatorStopped;
        }

        /// <summary>
        /// Event handlers must return void, so the dispatch task is awaited inside this handler
        /// rather than returned.
        /// </summary>
        private async void Reader_onMessageReceived(object sender, Message e)
        {
            await DispatchAsync(e);
        }

        public void Stop()
        {
            Logger.Log("Stopping Dispatcher ...");

            CommunicatorComponent.Stop();

            // Removing a delegate that is no longer subscribed has no effect, so this is harmless
            // if the stopped handler already removed it.
            CommunicatorComponent.DispatchMessageReceived -= Reader_onMessageReceived;

            Logger.Log("Stopped dispatcher.");
        }

        internal async Task DispatchAsync(Message request)
        {
            Logger.Log("Dispatch  : Routing message...");

            Logger.Log("Dispatch  : Searching handler ...");
            Func<Message, Task> messageHandler = null;

            // A response is passed to the callback synchronously, but messageHandler stays null,
            // so responses also end at the "unable to find handler" log and return.
            if (request.Type == MessageType.Response)
            {
                if (responseHandler != null)
                {
                    responseHandler(request);
                }
            }
            else if (request.Type == MessageType.Request)
            {
                messageHandler = GetRequestHandler(request.Method);
            }
            else if (request.Type == MessageType.Event)
            {
                messageHandler = GetEventHandler(request.Method);
            }
            else
            {
                messageHandler = null;
            }

            if (messageHandler == null)
            {
                Logger.Log("Dispatch  : Unable to find handler dont send any message just consume.");
                Logger.Log($"Request Details--> Id:{request.Id}, Type:{request.Type}, Method:{request.Method}");
                return;
            }

            try
            {
                Logger.Log("Dispatch  : Handler found...");

                Logger.Log("Dispatch  : Starting Request processing.");

                // A handler that returns a null task is treated as already completed.
                await (messageHandler(request) ?? Task.CompletedTask);

                Logger.Log("Dispatch  : Finished Request processing.");
            }
            catch (TaskCanceledException e)
            {
                Logger.Log(e);
            }
            catch (Exception e)
            {
                // An AggregateException whose first inner exception is a TaskCanceledException is
                // dropped silently, like direct cancellation; other exceptions are logged, and
                // none reaches the caller.
                if (e is AggregateException && ((AggregateException)e).InnerExceptions[0] is TaskCanceledException)
                {
                }
                else
                {
                    Logger.Log("Exception during Message dispatch");
                    Logger.Log(e);
                }
            }

            await Task.CompletedTask;
        }

        /// <summary>
        /// With replaceMethod false, registering "Add" twice throws; with true, the old "Add"
        /// wrapper is removed first and the new one takes its place.
        /// </summary>
        public void AddRequestHandler<TArguments, TResult>(RequestStronglyTyped<TArguments, TResult> request, Func<IContext<TResult>, TArguments, Task<TResult>> handler, bool replaceMethod)
        {
            if (replaceMethod)
            {
                if (requestProcessors.ContainsKey(request.RequestedMethodName))
                {
                    requestProcessors.Remove(request.RequestedMethodName);
                }
            }

            requestProcessors.Add(request.RequestedMethodName, (requestMessage) =>
            {
                Logger.Log("Handler Binder  : starting handler...");
                // Each message gets its own token source, whose token reaches the handler through
                // the context.
                CancellationTokenSource c = new CancellationTokenSource();

                var contextObject = new Context<TResult>(CommunicatorComponent)
                {
                    Request = requestMessage,
                    CancellationToken = c.Token
                };

                Task<TResult> task = null;
                TArguments requestArgs = default;

                try
                {
                    if (requestMessage != null)
                    {
                        // A null message leaves requestArgs at default(TArguments), for example
                        // null for a class or 0 for an int.
                        requestArgs = requestMessage.PayLoad.ToObject<TArguments>();
                    }

                    Logger.Log("Handler Binder  : Started Processing");

                    // Only exceptions thrown before the handler returns its task are caught below;
                    // exceptions inside the returned task surface in DispatchAsync's catch blocks.
                    task = handler(contextObject, requestArgs);
                }
                catch (Exception e)
                {
                    Logger.Log(e);
                    // The error is sent back through the context, and that send task is returned
                    // so DispatchAsync awaits it like a normal result.
                    Task sent = contextObject.SendExceptionAsync(e);
                    Logger.Log("Handler Binder  : Sent Error.");
                    return sent;
                }

                return task;
            });
        }

        /// <summary>
        /// Works like AddRequestHandler, but with a non-generic context and without any reply on
        /// failure.
        /// </summary>
        public void AddEventListener<TArguments>(EventStronglyTyped<TArguments> eventRaised, Func<IContext, TArguments, Task> handler, bool replaceEvent)
        {
            if (replaceEvent)
            {
                if (eventHandlers.ContainsKey(eventRaised.EventedMethodName))
                {
                    eventHandlers.Remove(eventRaised.EventedMethodName);
                }
            }

            eventHandlers.Add(eventRaised.EventedMethodName, (requestMessage) =>
            {
                Logger.Log("Handler Binder  : starting event handler...");
                CancellationTokenSource c = new CancellationTokenSource();

                var contextObject = new Context(CommunicatorComponent)
                {
                    Request = requestMessage,
                    CancellationToken = c.Token
                };

                Task task = null;
                TArguments requestArgs = default;

                try
                {
                    if (requestMessage != null)
                    {
                        requestArgs = requestMessage.PayLoad.ToObject<TArguments>();
                    }

                    Logger.Log("Handler Binder  : Started event handling.");

                    task = handler(contextObject, requestArgs);
                }
                catch (Exception exc)
                {
                    // Event errors are only logged; task stays null, which DispatchAsync then
                    // awaits as a completed task.
                    Logger.Log("Event Handler : Raised error.");
                    Logger.Log(exc);
                }

                return task;
            });
        }
    }
}
