using System.Threading.Tasks;
using Telvonex.LoggerRegistryConfig;

namespace Telvonex.BodyWornCameraService
{
    internal static class TaskExtensions
    {
        /// <summary>
        /// Observes a task that nobody awaits: its failure is logged instead of being lost.
        /// </summary>
        public static void FailOnFaulted(this Task task)
        {
            task.ContinueWith(t => Log.Error("Task failed", t.Exception?.InnerException), TaskContinuationOptions.OnlyOnFaulted);
        }
    }
}
