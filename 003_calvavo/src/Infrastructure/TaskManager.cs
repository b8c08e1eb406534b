using System;
using System.Threading.Tasks;

namespace ZalraNia.Infrastructure
{
    /// <summary>
    /// Runs a named loop (the reader or the writer of the channel) on its own thread.
    /// </summary>
    internal class TaskManager
    {
        private readonly string name;
        private Task task;

        public TaskManager(string name)
        {
            this.name = name;
        }

        public Task Run(Func<Task> loop)
        {
            Logger.Log(name + " starting");
            // LongRunning gives the loop its own thread instead of a pool thread. Unwrap makes the
            // returned task end when the loop's own task ends, not at its first await.
            task = Task.Factory.StartNew(loop, TaskCreationOptions.LongRunning).Unwrap();
            return task;
        }

        /// <summary>
        /// Called once the loop has been told to end through its cancellation token.
        /// </summary>
        public void Stop()
        {
            // Only logs the state; it neither cancels the loop nor waits for it.
            Logger.Log(name + (task == null || task.IsCompleted ? " stopped" : " stopping"));
        }
    }
}
