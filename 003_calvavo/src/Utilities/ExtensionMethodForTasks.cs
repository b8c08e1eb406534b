using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using ZalraNia.Infrastructure;

namespace ZalraNia.Utilities
{
    /// <summary>
    /// Continuations for the tasks the services start without awaiting them.
    /// </summary>
    internal static class ExtensionMethodForTasks
    {
        /// <summary>
        /// Logs the exception of the task if it faults, then runs <paramref name="onFaulted"/> if given.
        /// </summary>
        public static Task ContinueWithOnFaulted(this Task task, Action<Task> onFaulted = null)
        {
            // OnlyOnFaulted means this continuation is canceled when the task succeeds or is
            // canceled. Awaiting the returned task then throws TaskCanceledException, so callers
            // should not await it. Reading t.Exception here marks the fault as observed.
            return task.ContinueWith(t =>
            {
                Logger.Log(t.Exception);
                onFaulted?.Invoke(t);
            }, TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// Once the task ends, removes <paramref name="currentTask"/> from the tasks in progress of <paramref name="ownerUri"/>.
        /// </summary>
        public static Task ContinueWithUpdatingTasksInProgress(this Task task,
            Action<ConcurrentDictionary<string, List<Task>>, string, object, Task> removeFromTasksInProgress,
            ConcurrentDictionary<string, List<Task>> tasksInProgress, string ownerUri, object tasksInProgressLockObj, Task currentTask)
        {
            // No continuation options are given, so this runs however the task ends: success,
            // fault or cancel. The entry is removed on failure too.
            return task.ContinueWith(t => removeFromTasksInProgress(tasksInProgress, ownerUri, tasksInProgressLockObj, currentTask));
        }
    }
}
