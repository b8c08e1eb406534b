/*
 * Runs async work on a single thread by installing a SynchronizationContext that queues posted
 * callbacks, which the calling thread then executes in order. The manager sets this context,
 * starts the task, and pumps the queue until the task finishes.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace ZalraNia.Infrastructure
{
    public class CustomContext : SynchronizationContext
    {
        readonly BlockingCollection<Tuple<SendOrPostCallback, object>> contextQueue = new BlockingCollection<Tuple<SendOrPostCallback, object>>();

        public override void Post(SendOrPostCallback method, object input)
        {
            contextQueue.Add(new Tuple<SendOrPostCallback, object>(method,input));
        }

        public void StartMessageLoop()
        {
            Tuple<SendOrPostCallback, object> msgContext;
            // With an infinite timeout, TryTake blocks until a callback arrives and returns false
            // only after EndLoop has completed adding and the queue is empty, which ends the loop.
            while(contextQueue.TryTake(out msgContext,Timeout.Infinite))
            {
                var msgHandler = msgContext.Item1;
                var msgData = msgContext.Item2;
                msgHandler(msgData);
            }
        }

        public void EndLoop()
        {
            contextQueue.CompleteAdding();
        }
    }

    internal class CustomContextManager
    {
        public static void Start(Func<Task> taskCreator)
        {
            if(SynchronizationContext.Current != null)
            {
                throw new InvalidOperationException("A SynchronizationContext is already assigned on this thread.");
            }
            var context = new CustomContext();
            SynchronizationContext.SetSynchronizationContext(context);
            var task = taskCreator();
            // Runs on the thread pool, so ending the loop does not wait behind the blocked pumping
            // thread.
            task.ContinueWith((t)=> {
                context.EndLoop();
            }, TaskScheduler.Default);

            context.StartMessageLoop();
            // The task has finished by now; GetResult rethrows its exception directly rather than
            // wrapped in an AggregateException.
            task.GetAwaiter().GetResult();
        }
    }
}
