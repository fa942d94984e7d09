using System;
using System.ComponentModel;
using System.Management;
using VideoOS.Platform;
using System.CodeDom.Compiler;
using Telvonex.OptimizerCommon.Util;


namespace Telvonex.OptimizerCommon
{
    [Localizable(false)]
    internal class Settings
    {
        private static IRegistryService registryService = new RegistryService("SOFTWARE\\Telvonex Communications\\TELVONEX Optimizer for Milestone XProtect");


        public static bool UsageDataCollectionEnabled
        {
            get { return registryService.ReadBool("UsageDataCollection", false); }
            set { AdminTasksHelper.UpdateUsageDataSetting("general", value); }
        }


        public static bool DeviceDataCollectionEnabled
        {
            get { return registryService.ReadBool("DeviceDataCollection", false); }
            set { AdminTasksHelper.UpdateUsageDataSetting("device", value); }
        }


        public static string InstallationId
        {
            get
            {
                var registryValue = "InstallationId";
                var installationId = registryService.ReadString(registryValue, null);

                if (string.IsNullOrEmpty(installationId))
                {
                    try
                    {
                        registryService.WriteString(registryValue, Guid.NewGuid().ToString());
                        installationId = registryService.ReadString(registryValue, null);
                    }
                    catch
                    {
                        return Guid.Empty.ToString();
                    }
                }

                return installationId;
            }
        }


        public static Version CurrentVersion
        {
            get
            {
                var registryValue = "CurrentVersion";
                var val = registryService.ReadString(registryValue, null);

                if (!string.IsNullOrEmpty(val))
                {
                    return new Version(val);
                }

                return null;

            }
        }


        public static string ReleaseType
        {
            get
            {
                var registryValue = "ReleaseType";
                return registryService.ReadString(registryValue, string.Empty);
            }
        }


        public static Version LastestVersion
        {
            get
            {
                var registryValue = "LastestVersion";
                return new Version(registryService.ReadString(registryValue, "0.0.0.0", true));
            }

            set
            {
                var registryValue = "LastestVersion";
                registryService.WriteString(registryValue, value.ToString(), true);
            }
        }


        public static bool IsUpdating
        {
            get
            {
                var registryValue = "Updating";
                return registryService.ReadBool(registryValue, false, true);
            }

            set
            {
                var registryValue = "Updating";
                if (value)
                {
                    registryService.WriteBool(registryValue, value, true);
                }
                else
                {
                    registryService.DeleteValue(registryValue, true);
                }
            }
        }



        public static bool IsDataCollectionSelectionMade
        {
            get
            {
                var registryValue = "IsDataCollectionSelectionMade";
                return registryService.ReadBool(registryValue, false, true);
            }

            set
            {
                var registryValue = "IsDataCollectionSelectionMade";
                if (value)
                {
                    registryService.WriteBool(registryValue, value, true);
                }
                else
                {
                    registryService.DeleteValue(registryValue, true);
                }
            }
        }


        public static NotificationSetting DefaultNotificationSetting
        {
            get
            {
                var registryValue = "DefaultNotificationSetting";

                var value = registryService.ReadString(registryValue, string.Empty);
                switch (value)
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
