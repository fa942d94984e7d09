using System.Threading.Tasks;

namespace Telvonex.LoggerRegistryConfig
{
    public static class TaskExtensions
    {
        /// <summary>
        /// Logs the exception of a task that is not awaited, should it fail.
        /// </summary>
        public static Task LogError(this Task task, string message = null)
        {
            return task.ContinueWith(
                t => Log.Error(message ?? "Task failed", t.Exception.GetBaseException()),
                TaskContinuationOptions.OnlyOnFaulted);
        }
    }
}
