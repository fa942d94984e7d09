using System.Reflection;
using Telvonex.ApplicationTracking;
using Telvonex.LoggerRegistryConfig;
using Telvonex.OptimizerCommon.Tracking;

namespace Telvonex.BodyWornCamera.Util
{
    /// <summary>
    /// Starts an application's log (settings under the application's name) and, if wanted, its
    /// usage tracking.
    /// </summary>
    public static class DiagnosticsHelper
    {
        public static void InitLoggingAndTracking(Assembly assembly, bool throwOnError, bool enableTracking)
        {
            var name = assembly.GetName().Name;
            Log.Init(name, name);
            Log.Info($"{name} {assembly.GetName().Version} started");

            if (enableTracking)
            {
                var tracker = TrackerHelper.Init(name);
                TrackerHelper.Configure(tracker, throwOnError);
                TrackerHelper.AddGlobalProperties(tracker);
            }
        }
    }
}
