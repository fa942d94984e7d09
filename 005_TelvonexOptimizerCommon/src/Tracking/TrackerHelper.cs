using System;
using System.ComponentModel;
using System.Net;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Telvonex.ApplicationTracking;

namespace Telvonex.OptimizerCommon.Tracking
{
    /// <summary>
    /// Helper class to setup <see cref="ITracker" />.
    /// </summary>
    [Localizable(false)]
    public class TrackerHelper
    {
        private const string ConnectionStringDev =
            "InstrumentationKey=YOUR_DEV_INSTRUMENTATION_KEY;IngestionEndpoint=https://northeurope-4.in.applicationinsights.azure.com/;LiveEndpoint=https://northeurope.livediagnostics.monitor.azure.com/;ApplicationId=YOUR_DEV_APPLICATION_ID";

        private const string ConnectionStringProd =
            "InstrumentationKey=YOUR_PROD_INSTRUMENTATION_KEY;IngestionEndpoint=https://northeurope-3.in.applicationinsights.azure.com/;LiveEndpoint=https://northeurope.livediagnostics.monitor.azure.com/;ApplicationId=YOUR_PROD_APPLICATION_ID";

        private static Regex modelRegex = new Regex(@"TELVONEX ([^\s]+)", RegexOptions.Compiled);
        private static IWebProxy webProxy = null;

        public static ITracker Init(string prefix)
        {
            TrackerConfiguration configuration;

            if (Environment.UserDomainName.StartsWith("DEVCORP") || Environment.UserDomainName == "DEVPARTNER")
            {
                configuration = new TrackerConfiguration(ConnectionStringDev);
            }
            else
            {
                configuration = new TrackerConfiguration(ConnectionStringProd);
            }

            TrackerFactory.Enabled = Settings.UsageDataCollectionEnabled;

            if (webProxy == null)
            {
                webProxy = WebRequest.GetSystemWebProxy();
            }

            TrackerFactory.Init(configuration, prefix, Settings.InstallationId, Assembly.GetCallingAssembly(), webProxy);

            return TrackerFactory.Instance;
        }


        public static void Configure(ITracker tracker, bool throwOnError)
        {
#if DEBUG
            EnableThrowOnError(tracker);
#endif
        }

        public static void AddGlobalProperties(ITracker tracker)
        {
            tracker.SetProperty("ReleaseType", Settings.ReleaseType);
            tracker.SetProperty("OptimizerVersion",
                Settings.CurrentVersion != null ? Settings.CurrentVersion.ToString() : null);
        }

        /// <summary>
        /// Tracks an error for a faulted task, otherwise runs the post action and tracks its errors
        /// </summary>
        public static void TrackTaskResult(ITracker tracker, Task continuationAction, string description = null,
                                           Action postAction = null)
        {
            description = description != null ? ": " + description : string.Empty;

            if (continuationAction.IsFaulted)
            {
                tracker.TrackError("Task failed" + description, continuationAction.Exception.InnerException);
                return;
            }

            if (postAction != null)
            {
                try
                {
                    postAction();
                }
                catch (Exception e)
                {
                    tracker.TrackError("Task post action failed" + description, e);
                }
            }
        }

        /// <summary>
        /// Tracks an error for a faulted task, otherwise runs the post action with the result and tracks its errors
        /// </summary>
        public static void TrackTaskResult<T>(ITracker tracker, Task<T> continuationAction, string description = null,
                                              Action<T> postAction = null)
        {
            description = description != null ? ": " + description : string.Empty;

            if (continuationAction.IsFaulted)
            {
                tracker.TrackError("Task failed" + description, continuationAction.Exception.InnerException);
                return;
            }

            if (postAction != null)
            {
                try
                {
                    postAction(continuationAction.Result);
                }
                catch (Exception e)
                {
                    tracker.TrackError("Task post action failed" + description, e);
                }
            }
        }

        public static string FindModel(string cameraName)
        {
            var match = modelRegex.Match(cameraName);
            if (match.Success)
            {
                return match.Groups[1].Value;
            }

            return string.Empty;
        }

        private static void EnableThrowOnError(ITracker tracker)
        {
            tracker.ThrowOnError = true;
        }
    }
}
