namespace Telvonex.OptimizerCommon
{
  using Telvonex.OptimizerCommon.Util;

  /// <summary>
  /// Registry based feature flags
  /// </summary>
  [System.ComponentModel.Localizable(false)]
  public class FeatureFlags
  {
    private static IRegistryService registryService = new RegistryService(@"SOFTWARE\Telvonex Communications\TELVONEX Optimizer for Milestone XProtect\Features");

    /// <summary>
    /// Gets a value indicating whether to enable the DirectDeviceConnection.
    /// </summary>
    public static bool DirectDeviceConnection
    {
      get { return registryService.ReadBool("DirectDeviceConnection", false); }
    }

    /// <summary>
    /// Gets a value indicating whether to enable the ForensicServerSearch.
    /// </summary>
    public static bool ForensicServerSearch
    {
      get { return registryService.ReadBool("ForensicServerSearch", false); }
    }

    /// <summary>
    /// Gets a value indicating whether to enable the SdCardHealth.
    /// </summary>
    public static bool SdCardHealth
    {
      get { return registryService.ReadBool("SdCardHealth", false); }
    }

    /// <summary>
    /// Gets a value indicating whether to enable DwellTimeChart.
    /// </summary>
    public static bool DwellTimeChart
    {
      get { return registryService.ReadBool("DwellTimeChart", false); }
    }

    /// <summary>
    /// Gets a value indicating whether to enable DeviceBridge.
    /// </summary>
    public static bool DeviceBridge
    {
      get { return registryService.ReadBool("DeviceBridge", false); }
    }
  }
}
