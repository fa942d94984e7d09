/*
 * Holds one lazily created ITracker for the library, which is built and configured through
 * TrackerHelper on first access.
 */
namespace Telvonex.OptimizerCommon
{
  using Telvonex.ApplicationTracking;
  using Telvonex.OptimizerCommon.Tracking;

  [System.ComponentModel.Localizable(false)]
  internal class Tracker
  {
    private static ITracker instance;

    public static ITracker Instance
    {
      get
      {
        // The first read runs Init with throwOnError true, so configuration errors reach that
        // caller.
        if (instance == null)
        {
          Init();
        }

        return instance;
      }
    }

    private static void Init(bool throwOnError = true)
    {
      instance = TrackerHelper.Init(string.Empty);
      TrackerHelper.Configure(instance, throwOnError);
      TrackerHelper.AddGlobalProperties(instance);
    }
  }
}
