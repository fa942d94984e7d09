namespace Telvonex.OptimizerCommon
{
  using System;
  using Util;

  /// <summary>
  /// Stores in the registry.
  /// </summary>
  [System.ComponentModel.Localizable(false)]
  public class Settings
  {
    private static IRegistryService registryService = new RegistryService(@"SOFTWARE\Telvonex Communications\TELVONEX Optimizer for Milestone XProtect");

    /// <summary>
    /// Gets a value indicating whether Usage data collection is enabled.
    /// </summary>
    public static bool UsageDataCollectionEnabled
    {
      get
      {
        return registryService.ReadBool("UsageDataCollection", false);
      }

      set
      {
        AdminTasksHelper.UpdateUsageDataSetting("general", value);
      }
    }

    /// <summary>
    /// Gets a value indicating whether Device data collection is enabled by admin.
    /// </summary>
    public static bool DeviceDataCollectionEnabled
    {
      get
      {
        return registryService.ReadBool("DeviceDataCollection", false);
      }

      set
      {
        AdminTasksHelper.UpdateUsageDataSetting("device", value);
      }
    }

    /// <summary>
    /// Gets a value indicating the InstallationId.
    /// </summary>
    public static string InstallationId
    {
      get
      {
        var key = "InstallationId";

        var installationId = registryService.ReadString(key);
        if (string.IsNullOrEmpty(installationId))
        {
          try
          {
            registryService.WriteString(key, Guid.NewGuid().ToString());
            installationId = registryService.ReadString(key);
          }
          catch
          {
            return Guid.Empty.ToString();
          }
        }

        return installationId;
      }
    }

    /// <summary>
    /// Gets a string indicating current version.
    /// </summary>
    public static Version CurrentVersion
    {
      get
      {
        var key = "CurrentVersion";

        var version = registryService.ReadString(key);
        if (!string.IsNullOrEmpty(version))
        {
          return new Version(version);
        }
        else
        {
          return null;
        }
      }
    }

    /// <summary>
    /// Gets a string indicating the release type.
    /// </summary>
    public static string ReleaseType
    {
      get
      {
        var key = "ReleaseType";
        return registryService.ReadString(key, string.Empty);
      }
    }

    /// <summary>
    /// Gets or sets the lastest version that is available for download.
    /// </summary>
    public static Version LastestVersion
    {
      get
      {
        return new Version(registryService.ReadString("LastestVersion", "0.0.0.0", true));
      }

      set
      {
        registryService.WriteString("LastestVersion", value.ToString(), true);
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether app is updating.
    /// </summary>
    public static bool IsUpdating
    {
      get
      {
        return registryService.ReadBool("Updating", false, true);
      }

      set
      {
        if (value)
        {
          registryService.WriteBool("Updating", value, true);
        }
        else
        {
          registryService.DeleteValue("Updating", true);
        }
      }
    }

    public static bool IsDataCollectionSelectionMade
    {
      get
      {
        return registryService.ReadBool("IsDataCollectionSelectionMade", false, true);
      }

      set
      {
        if (value)
        {
          registryService.WriteBool("IsDataCollectionSelectionMade", value, true);
        }
        else
        {
          registryService.DeleteValue("IsDataCollectionSelectionMade", true);
        }
      }
    }

    public static NotificationSetting DefaultNotificationSetting
    {
      get
      {
        var key = "DefaultNotificationSetting";

        var ns = registryService.ReadString(key, string.Empty);

        switch (ns)
        {
          case "disable":
            return NotificationSetting.Disable;
          case "enable":
            return NotificationSetting.Enable;
          default:
            return NotificationSetting.NotSet;
        }
      }
    }
  }
}
