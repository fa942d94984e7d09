using System;
using System.ComponentModel;
using System.Linq;
using VideoOS.ConfigurationAPI;
using VideoOS.Platform;

namespace Telvonex.OptimizerCommon.Administration
{
    [Localizable(false)]
    public class RecordingServerConfigurationService : BaseConfigurationService, IRecordingServerConfigurationService
    {
        public RecordingServerConfigurationService(ServerId siteId) : base(siteId) { }

        /// <summary>
        /// Saves a hardware child to the recording server.
        /// </summary>
        /// <param name="recordingServer">Recording server to be saved.</param>
        /// <param name="hardwareAddress">URL to the device, e.g. http://ipaddress</param>
        /// <param name="hardwareDriverPath">Hardware driver id extracted from device driver path.</param>
        /// <param name="username">The device username.</param>
        /// <param name="password">The device password.</param>
        /// <param name="customData">The device custom data.</param>
        /// <returns>The added hardware object</returns>
        public ConfigurationItem AddHardware(ConfigurationItem recordingServer, string hardwareAddress, string hardwareDriverPath, string username, string password, string customData = null)
        {
            var item = InvokeMethod(ServiceSiteId, recordingServer, "AddHardware", true);

            SetParameter(item, "HardwareAddress", hardwareAddress);
            SetParameter(item, "HardwareDriverPath", hardwareDriverPath);
            SetParameter(item, "UserName", username);
            SetParameter(item, "Password", password);
            SetParameter(item, "CustomData", customData == null ? string.Empty : customData);

            var result = InvokeMethod(ServiceSiteId, item, "AddHardware", false, TimeSpan.FromSeconds(10));

            var newPath = ConfigApiHelper.GetProperty(result, "Path")?.Value;
            return ConfigurationService.GetItem(newPath);
        }

        public void DeleteHardware(ConfigurationItem hardware)
        {
            if (hardware?.ItemType != "Hardware")
            {
                throw new ArgumentException("Invalid recording server or hardware item");
            }

            var recordingServer = ConfigurationService.GetItem(hardware.ParentPath);

            var item = InvokeMethod(ServiceSiteId, recordingServer, "DeleteHardware", true);
            SetParameter(item, "ItemSelection", hardware.Path, false);
            InvokeMethod(ServiceSiteId, item, "DeleteHardware", false, TimeSpan.FromSeconds(10));
        }

        /// <summary>
        /// Finds the hardware device driver.
        /// </summary>
        /// <param name="recordingServer">Recording server to be searched.</param>
        /// <param name="id">ID of the driver, looks similar to "AXISP85-D.10.12.48".</param>
        /// <param name="driver">The found driver, if successful.</param>
        /// <returns>True if the driver was found, otherwise false.</returns>
        public bool TryGetHardwareDriverById(ConfigurationItem recordingServer, string id, out ConfigurationItem driver)
        {
            driver = null;
            var hardwareDriverFolder = GetChildFolderOfType(recordingServer, "HardwareDriverFolder");
            if (hardwareDriverFolder == null) return false;

            var hardwareDrivers = ConfigurationService.GetChildItems(hardwareDriverFolder.Path);            
            driver = hardwareDrivers.FirstOrDefault(d => GetProperty(d, "Id")?.Value == id);
            return driver != null;
        }

        /// <summary>
        /// Finds the hardware child using the recording server as a placeholder.
        /// </summary>
        /// <param name="recordingServer">Recording server to be searched.</param>
        /// <param name="id">ID of the hardware, e.g. f50666cf-0904-42f8-8d9f-6c36f7456bc7.</param>
        /// <param name="hardware">The found hardware, if successful.</param>
        /// <returns>True if the hardware was found, otherwise false.</returns>
        public bool TryGetHardwareById(ConfigurationItem recordingServer, string id, out ConfigurationItem hardware)
        {
            hardware = null;
            var hardwareFolder = GetChildFolderOfType(recordingServer, "HardwareFolder");
            if (hardwareFolder == null) return false;

            var hardwareItems = ConfigurationService.GetChildItems(hardwareFolder.Path);
            hardware = hardwareItems.FirstOrDefault(d => GetProperty(d, "Id")?.Value == id);
            return hardware != null;
        }

        private ConfigurationItem GetChildFolderOfType(ConfigurationItem recordingServer, string folderType) =>
            recordingServer != null
                ? ConfigurationService.GetChildItems(recordingServer.Path)
                    ?.ToList()
                    ?.FirstOrDefault(c => c.ItemType == folderType)
                : null;

        private Property GetProperty(ConfigurationItem hardware, string key) => hardware.Properties.FirstOrDefault(p => p.Key == key);
    }
}
