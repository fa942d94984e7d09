/*
 * Reads and changes the metadata settings of devices through the inherited ConfigurationService.
 * Metadata items are found under the hardware's MetadataFolder child. For each metadata item, the
 * DeviceDriverSettingsFolder yields a DeviceDriverSettings item whose Stream child has properties
 * keyed with /MetadataEvents/ or /MetadataAnalytics/, holding yes or no. The Is methods only read
 * that property. The Configure methods change it, validate the stream item, save it and read the
 * saved value back to confirm it.
 */
using Telvonex.OptimizerCommon.Administration;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using VideoOS.ConfigurationAPI;
using VideoOS.Platform;
using System.Linq;

namespace Telvonex.OptimizerCommon.Metadata.Configuration
{
    [Localizable(false)]
    public class MetadataDeviceService : BaseConfigurationService, IMetadataDeviceService
    {
        public MetadataDeviceService(ServerId serverId) : base(serverId) 
        {
        }

        /// <summary>
        /// Returns an empty list, not null, when the hardware has no MetadataFolder child;
        /// otherwise it returns that folder's children of type Metadata.
        /// </summary>
        public List<ConfigurationItem> GetMetadataConfigurationItems(ConfigurationItem hardwareItem)
        {
            var mdf = ConfigurationService.GetChildItems(hardwareItem.Path).FirstOrDefault(c => c.ItemType == "MetadataFolder");
            if (mdf == null)
            {
                return new List<ConfigurationItem>();
            }
            return ConfigurationService.GetChildItems(mdf.Path).Where(c => c.ItemType == "Metadata").ToList();
        }

        public bool IsEventsDataEnabled(ConfigurationItem metadata)
        {
            var deviceDriverSettings = GetDeviceDriverSettings(metadata);
            var deviceStreamSettings = GetDeviceStreamSettings(deviceDriverSettings);
            // False when the driver settings, the Stream child, its properties or a matching key
            // are missing, and for any value other than exactly yes.
            return deviceStreamSettings?.Properties?.FirstOrDefault(p => p.Key.Contains("/MetadataEvents/"))?.Value == "yes";
        }
        
        public bool IsAnalyticsDataEnabled(ConfigurationItem metadata)
        {
            var deviceDriverSettings = GetDeviceDriverSettings(metadata);
            var deviceStreamSettings = GetDeviceStreamSettings(deviceDriverSettings);
            // Same lookup as IsEventsDataEnabled, using the analytics key.
            return deviceStreamSettings?.Properties?.FirstOrDefault(p => p.Key.Contains("/MetadataAnalytics/"))?.Value == "yes";
        }

        public void ConfigureEventSupport(ConfigurationItem metadata, bool enable)
        {
            ConfigureMetadataSetting(metadata, "MetadataEvents", enable);
        }

        public void ConfigureAnalyticsSupport(ConfigurationItem metadata, bool enable)
        {
            ConfigureMetadataSetting(metadata, "MetadataAnalytics", enable);
        }

        private void ConfigureMetadataSetting(ConfigurationItem metadata, string name, bool enable)
        {
            var deviceDriverSettings = GetDeviceDriverSettings(metadata);
            var deviceStreamSettings = GetDeviceStreamSettings(deviceDriverSettings);
            // Matches by substring on the key, so the first property whose key contains /name/ is
            // the one used.
            var driverProp = deviceStreamSettings?.Properties?.FirstOrDefault(p => p.Key.Contains($"/{name}/"));

            // Also reached when any earlier step of the lookup returned null.
            if (driverProp is null)
            {
                throw new InvalidOperationException("Property not found");
            }

            string previousState = driverProp.Value;
            string newState = enable ? "yes" : "no";

            // The in-memory item is changed before validation because ValidateItem checks the item
            // as it stands.
            driverProp.Value = newState;

            var validated = ConfigurationService.ValidateItem(deviceStreamSettings);
            if (validated.ValidatedOk)
            {
                var setResult = ConfigurationService.SetItem(deviceStreamSettings);
                var resultSettings = setResult.ResultItem;
                // Looks the value up by the exact key found above, in the item returned by
                // SetItem; if that item or property is missing, actualState is null and the check
                // below throws.
                string actualState = resultSettings?.Properties?.FirstOrDefault(p => p.Key == driverProp.Key )?.Value;
                if (actualState != newState)
                {
                    throw new InvalidOperationException($"Property '{name}' could not be configured");
                }
            }
            else
            {
                // Puts the old value back on the local item, so a failed validation leaves it as
                // it was before the call.
                driverProp.Value = previousState;
                throw new InvalidOperationException($"Property '{name}' could not be configured. " + validated.ErrorResults?.FirstOrDefault()?.ErrorText);
            }
        }

        private ConfigurationItem GetDeviceDriverSettings(ConfigurationItem deviceItem)
        {
            // Builds the folder path by appending /DeviceDriverSettingsFolder to the metadata
            // item's path; returns null when no DeviceDriverSettings child exists.
            var settingsFolderItems = ConfigurationService.GetChildItems(deviceItem.Path + "/DeviceDriverSettingsFolder");
            return settingsFolderItems?.FirstOrDefault(s => s.ItemType == "DeviceDriverSettings");
        }

        private ConfigurationItem GetDeviceStreamSettings(ConfigurationItem deviceDriverSettings)
        {
            // Looks only at the Children collection of the item passed in; null input or no Stream
            // child gives null.
            return deviceDriverSettings?.Children?.FirstOrDefault(s => s.ItemType == "Stream");
        }
    }
}
