/*
 * Wraps a shared Milestone Configuration API client so that callers can read and change
 * configuration items, and walk the item tree by path. Every write method follows the same
 * pattern: change the item locally, validate it on the server, save it with SetItem, and then
 * check the returned item. A validation failure raises ConfigApiValidationException, and any other
 * failed save raises a plain Exception. The read methods build child paths from known folder item
 * types, such as RecordingServerFolder, HardwareFolder and StorageFolder, and return the child
 * items the server reports.
 */
using Telvonex.OptimizerCommon.Administration.MipSdk;
using System;
using System.Collections.Generic;
using System.Linq;
using VideoOS.ConfigurationAPI;
using VideoOS.Platform;

namespace Telvonex.OptimizerCommon.Administration
{
    public class ConfigApiUtilityService : IConfigApiUtilityService
    {
        /// <summary>
        /// Static, so every instance shares one client. Only the first constructor call creates and
        /// initializes it, using the master site's hostname and port from EnvironmentManager.
        /// </summary>
        private static ConfigApiClient client;

        public ConfigApiUtilityService()
        {
            if (client == null)
            {
                client = new ConfigApiClient
                {
                    ServerAddress = EnvironmentManager.Instance.MasterSite.ServerId.ServerHostname,
                    Serverport = EnvironmentManager.Instance.MasterSite.ServerId.Serverport
                };
                // Initialize runs once, right after the address and port are set, and before any
                // method uses the client.
                client.Initialize();
            }
        }

        public void SetProperty(ConfigurationItem configItem, string propertyKey, string newValue)
        {
            Property property = null;
            // Throws if the key is missing, before anything is sent to the server.
            if (ConfigApiHelper.TryGetProperty(configItem, propertyKey, out property))
            {
                property.Value = newValue;
                ValidateResult validateResult = client.ValidateItem(configItem);
                if (validateResult.ValidatedOk)
                {
                    // Reassigning the parameter does not update the caller's variable, so the
                    // caller still holds its own item rather than the one the server returned.
                    configItem = client.SetItem(configItem).ResultItem;
                    // Reads the value back from the saved item, so a save that the server accepted
                    // but silently changed or ignored still counts as a failure.
                    if (configItem == null || !ConfigApiHelper.TryGetProperty(configItem, propertyKey, out property) || property.Value != newValue)
                    {
                        // Uses the property's display name when a property is available, and
                        // otherwise the raw key.
                        throw new Exception((property?.DisplayName ?? propertyKey) + " could not be set");
                    }
                }
                else
                {
                    throw new ConfigApiValidationException(validateResult);
                }
            }
            else
            {
                throw new Exception(propertyKey + " could not be set");
            }
        }

        public void SaveConfigItem(ConfigurationItem configItem)
        {
            ValidateResult validateResult = client.ValidateItem(configItem);
            if (validateResult.ValidatedOk)
            {
                configItem = client.SetItem(configItem).ResultItem;
                if (configItem == null)
                {
                    throw new Exception("Config item could not be set");
                }
            }
            else
            {
                throw new ConfigApiValidationException(validateResult);
            }
        }


        public void SetEnabled(ConfigurationItem configItem, bool enabled)
        {
            configItem.EnableProperty.Enabled = enabled;

            ValidateResult validateResult = client.ValidateItem(configItem);
            if (validateResult.ValidatedOk)
            {
                configItem = client.SetItem(configItem).ResultItem;
                // Like SetProperty, this confirms the saved item really carries the requested
                // Enabled state.
                if (configItem == null || configItem.EnableProperty.Enabled != enabled)
                {
                    throw new Exception("Enabled property for '" + configItem?.DisplayName + "' could not be set");
                }
            }
            else
            {
                throw new ConfigApiValidationException(validateResult);
            }
        }

        public ConfigurationItem GetRefreshedConfigItem(ConfigurationItem item)
        {
            return client.GetItem(item.Path);
        }

        /// <summary>
        /// Despite the plural name, this returns a single item: the first child of the first child
        /// folder whose ItemType matches. For example, if that folder holds the children A and B,
        /// it returns A. It returns null if no such folder exists or the folder has no children.
        /// </summary>
        public ConfigurationItem GetFolderItems(ConfigurationItem parentItem, string folderItemType)
        {
            ConfigurationItem folderItem = client.GetChildItems(parentItem.Path)?.FirstOrDefault(f => f.ItemType == folderItemType);
            return folderItem == null ? null : client.GetChildItems(folderItem.Path)?.FirstOrDefault();
        }

        public List<ConfigurationItem> GetAllRecordingServers()
        {
            ConfigurationItem recordingServerItem = client.GetItem("/");
            if (recordingServerItem == null)
            {
                throw new Exception("Recording servers could not be found");
            }

            //Find the Recording server folder item
            ConfigurationItem recServerFolder = client.GetChildItems(recordingServerItem.Path).FirstOrDefault(c => c.ItemType == "RecordingServerFolder");
            return client.GetChildItems(recServerFolder.Path).ToList();
        }

        public List<ConfigurationItem> GetHardwareItems(ConfigurationItem recordingServerIn = null)
        {
            List<ConfigurationItem> hardWares = new List<ConfigurationItem>();
            // With no server given, this collects the hardware of every recording server under the
            // fixed path "/RecordingServerFolder". For each server it appends "/HardwareFolder" to
            // that server's path.
            if (recordingServerIn == null)
            {
                foreach (ConfigurationItem recServer in client.GetChildItems("/RecordingServerFolder"))
                {
                    hardWares.AddRange(client.GetChildItems(recServer.Path + "/HardwareFolder"));
                }
            }
            else
            {
                hardWares.AddRange(client.GetChildItems(recordingServerIn.Path + "/HardwareFolder"));
            }
            return hardWares;
        }

        public ConfigurationItem GetDriverSettingsForHardware(ConfigurationItem hardware)
        {
            string hardwareId = ConfigApiHelper.GetProperty(hardware, "Id").Value;
            // Builds an item path from the hardware's Id property. For example, Id "abc" gives
            // "HardwareDriverSettings[abc]".
            return client.GetItem("HardwareDriverSettings[" + hardwareId + "]");
        }

        /// <summary>
        /// Walks two levels below the hardware. It first keeps the child folders accepted by
        /// IsValidSubItemType, then gathers each folder's device items. Folders keep the order the
        /// server returns, and devices are sorted only within their own folder.
        /// </summary>
        public List<ConfigurationItem> GetSubItemsForHardware(ConfigurationItem hardware, bool getOnlyEnabledDevices,
                                                              IEnumerable<string> validItemTypes = null)
        {
            List<ConfigurationItem> devices = new List<ConfigurationItem>();
            if (hardware != null)
            {
                var subItems = client.GetChildItems(hardware.Path);
                if (subItems != null)
                {
                    var validSubItems = subItems.Where(df => ConfigApiHelper.IsValidSubItemType(df, validItemTypes));
                    foreach (var configurationItem in validSubItems)
                    {
                        if (configurationItem != null)
                        {
                            var cameras = client.GetChildItems(configurationItem.Path);
                            if (cameras != null && cameras.Any())
                            {
                                List<ConfigurationItem> cameraItems = new List<ConfigurationItem>();
                                if (getOnlyEnabledDevices)
                                {
                                    // When only enabled devices are wanted, devices whose
                                    // EnableProperty is off are dropped before sorting.
                                    cameraItems.AddRange(cameras.Where(d => d.EnableProperty.Enabled));
                                }
                                else
                                {
                                    cameraItems.AddRange(cameras);
                                }
                                // Sorts by the Channel property as an integer, so channels "10"
                                // and "2" come out as 2, then 10. Every device must have a Channel
                                // property that holds a number, or the sort throws.
                                var sortedCameraItems = cameraItems.OrderBy(d => int.Parse(d.Properties.FirstOrDefault(p => p.Key == "Channel").Value));
                                devices.AddRange(sortedCameraItems);
                            }
                        }
                    }
                }
            }
            return devices;
        }

        public List<ConfigurationItem> GetRecordingServerStorages(ConfigurationItem recordingServer)
        {
            // Only items whose ItemType is exactly "RecordingServer" are accepted. Anything else,
            // including null, is rejected before the server is queried.
            if (recordingServer == null || recordingServer.ItemType != "RecordingServer")
            {
                throw new Exception("Invalid config item");
            }
            List<ConfigurationItem> serverItems = client.GetChildItems(recordingServer.Path).ToList();

            ConfigurationItem storageFolderItem = serverItems.FirstOrDefault(c => c.ItemType == "StorageFolder");
            // Assumes the server has a StorageFolder child; FirstOrDefault returns null otherwise.
            return client.GetChildItems(storageFolderItem.Path).ToList();
        }

        public ConfigurationItem GetServerSubFolderByItemType(string itemType)
        {
            ConfigurationItem serverItem = client.GetItem("/");
            if (serverItem == null)
            {
                throw new Exception("Server item not found");
            }
            // Searches only the direct children of the root item "/". It returns null when no
            // child has the given type.
            return client.GetChildItems(serverItem.Path).FirstOrDefault(c => c.ItemType == itemType);
        }

        public List<ConfigurationItem> GetAllTimeProfiles()
        {
            List<ConfigurationItem> timeProfileItems = new List<ConfigurationItem>();

            var timeProfile = GetServerSubFolderByItemType("TimeProfileFolder");
            ConfigurationItem[] childItems = client.GetChildItems(timeProfile.Path);
            // A null child array gives an empty list instead of null.
            timeProfileItems = childItems?.ToList() ?? timeProfileItems;
            return timeProfileItems;
        }

        public List<ConfigurationItem> GetAllRules()
        {
            List<ConfigurationItem> ruleItems = new List<ConfigurationItem>();

            var ruleFolderItem = GetServerSubFolderByItemType("RuleFolder");
            ConfigurationItem[] childItems = client.GetChildItems(ruleFolderItem.Path);
            ruleItems = childItems?.ToList() ?? ruleItems;
            return ruleItems;
        }

        public ConfigurationItem GetParentItem(ConfigurationItem configItem)
        {
            // Fetches the parent fresh from the server by its ParentPath, rather than using a
            // cached object.
            return client.GetItem(configItem.ParentPath);
        }
    }
}
