using System.Threading.Tasks;

namespace ZalraNia.Services.ScriptExecutionService
{
    internal static class OracleTaskExtensions
    {
        /// <summary>
        /// True for a waiting task not started yet, which the one who ends the wait may start.
        /// </summary>
        public static bool CanStartTask(this Task task)
        {
            return task != null && task.Status == TaskStatus.Created;
        }
    }
}
