/*
 * Declares the Configuration API operations that administration code uses on configuration items.
 * They cover setting properties and the enabled state, saving, re-reading an item and finding its
 * parent. They also walk from recording servers to hardware, driver settings, sub-items and
 * storages, and list all time profiles and rules.
 */
using System.Collections.Generic;
using VideoOS.ConfigurationAPI;

namespace Telvonex.OptimizerCommon.Administration
{
    public interface IConfigApiUtilityService
    {
        /// <summary>
        /// The new value is passed as text, so callers turn numbers and flags into strings before
        /// calling.
        /// </summary>
        void SetProperty(ConfigurationItem configItem, string propertyKey, string newValue);

        void SaveConfigItem(ConfigurationItem configItem);

        void SetEnabled(ConfigurationItem configItem, bool enabled);

        ConfigurationItem GetRefreshedConfigItem(ConfigurationItem item);

        ConfigurationItem GetFolderItems(ConfigurationItem parentItem, string folderItemType);

        List<ConfigurationItem> GetAllRecordingServers();

        List<ConfigurationItem> GetHardwareItems(ConfigurationItem recordingServerIn = null);

        ConfigurationItem GetDriverSettingsForHardware(ConfigurationItem hardware);

        List<ConfigurationItem> GetSubItemsForHardware(ConfigurationItem hardware, bool getOnlyEnabledDevices, IEnumerable<string> validItemTypes = null);

        List<ConfigurationItem> GetRecordingServerStorages(ConfigurationItem recordingServer);

        ConfigurationItem GetServerSubFolderByItemType(string itemType);

        List<ConfigurationItem> GetAllTimeProfiles();

        List<ConfigurationItem> GetAllRules();

        ConfigurationItem GetParentItem(ConfigurationItem configItem);
    }
}
