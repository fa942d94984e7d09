/*
 * Attaches a continuation that runs only when the task faults and reports the first inner
 * exception through the given tracker. Track returns at once, and the continuation is not handed
 * back to the caller.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Telvonex.LoggerRegistryConfig;

namespace Telvonex.ApplicationTracking
{
    public static class TaskTrackingExtensions
    {
        public static void Track(this Task task, ITracker tracker, string description = null)
        {
            task.ContinueWith(a =>
            {
                var ex = a.Exception?.InnerException;
                description = (description == null) ? "Task failed" : "Task failed: " + description;

                // With ThrowOnError set, the failure is logged and raised as a Trace.Assert
                // failure carrying the exception's type, message and stack trace, instead of going
                // through TrackError.
                if (tracker.ThrowOnError)
                {
                    Log.Error(description, ex);

                    description += "\n\n" + ex.GetType().ToString() + ": " + ex.Message;
                    description += "\n\n" + ex.StackTrace.ToString();
                    Trace.Assert(false, description);
                }
                else
                {
                    tracker.TrackError(description, ex);
                }
            }, TaskContinuationOptions.OnlyOnFaulted);
        }
    }
}
