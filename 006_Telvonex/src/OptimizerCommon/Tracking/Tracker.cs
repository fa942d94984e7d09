/*
 * Wraps the shared application tracker. Init configures TrackerFactory from settings and replaces
 * Instance. The TrackTaskResult overloads take a completed task and either report its fault or run
 * a follow-up action. Until Init runs, Instance is whatever TrackerFactory.Instance held when this
 * class was first used.
 */
using Telvonex.ApplicationTracking;
using System;
using System.ComponentModel;
using System.Net;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Telvonex.LoggerRegistryConfig;

namespace Telvonex.OptimizerCommon.Tracking
{
    [Localizable(false)]
    internal class Tracker
    {
        public static ITracker Instance { get; private set; } = TrackerFactory.Instance;

        /// <summary>
        /// Captures the first run of non-whitespace after "TELVONEX ", matched case-sensitively.
        /// For example, "TELVONEX AB-12 Front" yields "AB-12".
        /// </summary>
        private static Regex modelRegex = new Regex("TELVONEX ([^\\s]+)", RegexOptions.Compiled);

        public static void Init(string prefix, bool throwOnError = true)
        {
            // The client id depends on the user's domain. A domain starting with TELVONEX, or
            // equal to EXAMPLEDOMAIN, gets the internal id.
            var clientID = Environment.UserDomainName.StartsWith("TELVONEX") || Environment.UserDomainName == "EXAMPLEDOMAIN" ? "YOUR_INTERNAL_TRACKING_CLIENT_ID" : "YOUR_TRACKING_CLIENT_ID";

            // Enabled is set from the usage-data setting before the factory is initialized.
            TrackerFactory.Enabled = Settings.UsageDataCollectionEnabled;
            TrackerFactory.Init(clientID, prefix, Settings.InstallationId, Assembly.GetExecutingAssembly(), WebRequest.GetSystemWebProxy());
            Instance = TrackerFactory.Instance;
            Instance.SetProperty("ReleaseType", Settings.ReleaseType);
            Instance.SetProperty("OptimizerVersion", Settings.CurrentVersion?.ToString());
        }

        public static void TrackTaskResult(Task continuationAction, string description = null, Action postAction = null)
        {
            // A null description adds nothing; otherwise ": " is prefixed. For example, "load"
            // gives "Task failed: load".
            description = description != null ? ": " + description : string.Empty;

            // Only the aggregate's first inner exception is reported. A cancelled task is not
            // faulted, so it still reaches the post action.
            if (continuationAction.IsFaulted)
            {
                Instance.TrackError("Task failed" + description, continuationAction.Exception.InnerException);
            }
            else if (postAction != null)
            {
                try
                {
                    postAction();
                }
                catch (Exception e)
                {
                    Instance.TrackError("Task post action failed" + description, e);
                }
            }
        }

        public static void TrackTaskResult<T>(Task<T> continuationAction, string description = null, Action<T> postAction = null)
        {
            description = description != null ? ": " + description : string.Empty;

            // Same flow as the non-generic overload. For a cancelled task, reading Result throws,
            // and that is tracked as "Task post action failed".
            if (continuationAction.IsFaulted)
            {
                Instance.TrackError("Task failed" + description, continuationAction.Exception.InnerException);
            }
            else if (postAction != null)
            {
                try
                {
                    postAction(continuationAction.Result);
                }
                catch (Exception e)
                {
                    Instance.TrackError("Task post action failed" + description, e);
                }
            }
        }

        public static string FindModel(string cameraName)
        {
            var match = modelRegex.Match(cameraName);
            return match.Success ? match.Groups[1].Value : string.Empty;
        }

        private static void EnableThrowOnError() => Instance.ThrowOnError = true;
    }
}
