using Telvonex.LoggerRegistryConfig;
using Telvonex.OptimizerCommon.Network;
using Telvonex.OptimizerCommon.Administration;
using Telvonex.OptimizerCommon.Administration.MipSdk;
using Telvonex.OptimizerCommon.Network;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using VideoOS.ConfigurationAPI;
using VideoOS.Platform;

namespace Telvonex.OptimizerCommon.Util
{
    [Localizable(false)]
    public class DeviceTreeFinder
    {
        private readonly Guid deviceKind;
        private readonly bool onlyShowOneDevicePerHost;
        private static ConfigApiClient client;
        private static readonly Regex SingleDeviceNamePurgeRegex = new Regex("(?:( - Camera \\d+))*(?:( - Speaker \\d+))*(?:( - Output \\d+))*$", RegexOptions.Compiled);

        public DeviceTreeFinder(Guid deviceKind, bool onlyShowOneDevicePerHost = false)
        {
            this.deviceKind = deviceKind;
            this.onlyShowOneDevicePerHost = onlyShowOneDevicePerHost;
        }

        public Task<IEnumerable<Folder>> FindAllAsync(int depth = int.MaxValue, CancellationToken ct = default(CancellationToken))
        {
            Init();

            // Tasks are used so that all related work can be done in a background thread, this to avoid locking the UI
            return Task.Run(() =>
            {
                try
                {
                    return GetFoldersAndDevices(client.GetItem($"/{GetDeviceGroupFolderName()}"), depth, null, ct);
                }
                // If for example in standalone mode the user switches to a remote server the find action will be cancelled
                catch (ObjectDisposedException)
                {
                    return new List<Folder>();
                }
            });
        }

        public async Task LoadFolderAsync(Folder folder, int depth, CancellationToken ct = default(CancellationToken))
        {
            Init();

            if (IsFolderFullyLoaded(folder, depth))
            {
                return;
            }

            if (!(folder.UserData is ConfigurationItem item))
            {
                throw new ArgumentException("Folder without ConfigurationItem cannot be loaded");
            }

            // Tasks are used so that all related work can be done in a background thread, this to avoid locking the UI
            await Task.Run(() =>
            {
                try
                {
                    (folder.FolderList, folder.DeviceList) = GetChildFoldersAndDevices(item, depth, folder, ct);
                    folder.IsLoaded = true;
                }
                // If for example in standalone mode the user switches to a remote server the find action will be cancelled
                catch (ObjectDisposedException) { }
            });
        }

        private void Init()
        {
            if (client == null)
            {
                client = new ConfigApiClient
                {
                    ServerAddress = EnvironmentManager.Instance.MasterSite.ServerId.ServerHostname,
                    Serverport = EnvironmentManager.Instance.MasterSite.ServerId.Serverport
                };
                client.Initialize();
            }
        }

        private bool IsFolderFullyLoaded(Folder folder, int depth)
        {
            if (depth <= 0)
            {
                return true;
            }

            if (!folder.IsLoaded)
            {
                return false;
            }

            return folder.FolderList.All(f => IsFolderFullyLoaded(f, depth - 1));
        }

        private bool TryGetTelvonexDevice(ConfigurationItem configItem, Folder parentFolder, out Device device, out int videoChannel)
        {
            DeviceConfigurationItems deviceConfigurationItems = new DeviceConfigurationItems();
            device = null;
            videoChannel = -1;

            if (!InitDeviceConfigurationItems(deviceConfigurationItems, configItem, out ConfigurationItem hardwareSettingsConfigurationItem, out string deviceId))
            {
                Log.Error("Init device configuration items failed");
                return false;
            }

            GetDeviceHardwareDetails(hardwareSettingsConfigurationItem, out string model, out string host, out int httpPort, out int httpsPort, out string userName);
            if (!DeviceHelper.IsTelvonexDevice(model, out DeviceType deviceType, out _))
            {
                return false;
            }

            if (configItem.ItemType == "Speaker")
            {
                deviceType = DeviceType.Speaker;
            }
            else if (configItem.ItemType == "Output")
            {
                deviceType = DeviceType.Output;
            }

            int.TryParse(deviceConfigurationItems.DeviceConfigurationItem.Properties.FirstOrDefault(p => p.Key.Equals("Channel"))?.Value, out videoChannel);

            Item item = Configuration.Instance.GetItem(new Guid(deviceId), deviceKind);
            if (item == null)
            {
                return false;
            }

            FQID recordingServerDeviceFqid = item.FQID;
            device = new Device(GetFriendlyDeviceName(configItem), recordingServerDeviceFqid.ObjectId.ToString(), deviceType, host, string.Empty, model, string.Empty, string.Empty, userName, string.Empty, httpPort, httpsPort, parentFolder, new List<FolderData>(), null, recordingServerDeviceFqid, Device_OnDeviceDetailsRequest);
            return true;
        }

        private string GetFriendlyDeviceName(ConfigurationItem configItem)
        {
            string name = configItem.Properties.FirstOrDefault(id => id.Key.Equals("Name"))?.Value;
            if (onlyShowOneDevicePerHost)
            {
                name = SingleDeviceNamePurgeRegex.Replace(name, string.Empty);
            }

            return name;
        }

        private bool InitDeviceConfigurationItems(DeviceConfigurationItems deviceConfigurationItems, ConfigurationItem configItem, out ConfigurationItem hardwareConfigurationItem, out string deviceId)
        {
            deviceId = configItem.Properties.FirstOrDefault(id => id.Key.Equals("Id"))?.Value;
            if (string.IsNullOrEmpty(deviceId))
            {
                hardwareConfigurationItem = null;
                return false;
            }

            string[] deviceParentPath = configItem.ParentPath.Split(new char[] { '[', ']' }); // "/CameraFolder[identifier]" => "CameraFolder", "identifier"
            hardwareConfigurationItem = client.GetItem($"Hardware[{deviceParentPath[1]}]");
            try
            {
                deviceConfigurationItems.PopulateConfigurationItems(hardwareConfigurationItem, deviceKind, Guid.Parse(deviceId), client, false, false);
                hardwareConfigurationItem = deviceConfigurationItems.HardwareConfigurationItem;
                return true;
            }
            catch (InterconnectedException e)
            {
                Log.Error("Could not get device settings", e);
                return false;
            }
        }

        private IEnumerable<Folder> GetFoldersAndDevices(ConfigurationItem item, int depth, Folder parent, CancellationToken ct)
        {
            ct.ThrowIfCancellationRequested();

            List<Folder> folderList = new List<Folder>();
            if (IsGroup(item.ItemType))
            {
                Folder folder = new Folder(item.DisplayName, item.Path, parent, item);
                folderList.Add(folder);
                if (depth > 0)
                {
                    folder.IsLoaded = true;
                    (folder.FolderList, folder.DeviceList) = GetChildFoldersAndDevices(item, depth, folder, ct);
                }
            }
            else if (IsGroupFolder(item.ItemType))
            {
                foreach (ConfigurationItem subItem in GetItemChildren(item))
                {
                    folderList.AddRange(GetFoldersAndDevices(subItem, depth - 1, parent, ct));
                }
            }

            folderList.Sort((a, b) => a.Name.CompareTo(b.Name));

            return folderList;
        }

        /// <summary>
        /// The sub-folders and devices under a group's folder children, with <paramref name="parent"/> as
        /// their parent; a group without such children gets empty lists.
        /// </summary>
        private (IEnumerable<Folder>, IEnumerable<Device>) GetChildFoldersAndDevices(ConfigurationItem item, int depth, Folder parent, CancellationToken ct)
        {
            IEnumerable<Folder> folderList = new List<Folder>();
            IEnumerable<Device> deviceList = new List<Device>();
            foreach (ConfigurationItem subItem in GetItemChildren(item))
            {
                if (IsGroupFolder(subItem.ItemType))
                {
                    folderList = GetFoldersAndDevices(subItem, depth, parent, ct);
                }
                else if (IsDeviceFolder(subItem.ItemType))
                {
                    deviceList = GetDevices(subItem, parent, ct);
                }
            }

            return (folderList, deviceList);
        }

        private IEnumerable<Device> GetDevices(ConfigurationItem deviceFolderItem, Folder parentFolder, CancellationToken ct)
        {
            Dictionary<string, List<Device>> deviceRecorderMap = new Dictionary<string, List<Device>>();

            foreach (ConfigurationItem configItem in GetItemChildren(deviceFolderItem))
            {
                ct.ThrowIfCancellationRequested();

                if (IsDevice(configItem.ItemType) && TryGetTelvonexDevice(configItem, parentFolder, out Device device, out int videoChannel))
                {
                    if (!deviceRecorderMap.TryGetValue(device.Address, out List<Device> deviceList))
                    {
                        deviceList = new List<Device>();
                        deviceRecorderMap.Add(device.Address, deviceList);
                    }

                    if (onlyShowOneDevicePerHost)
                    {
                        if (!deviceList.Any() || videoChannel == 0)
                        {
                            deviceList.Clear();
                            deviceList.Add(device);
                        }
                    }
                    else
                    {
                        deviceList.Add(device);
                    }
                }
            }

            List<Device> devices = deviceRecorderMap.Values.SelectMany(d => d).ToList();
            devices.Sort((a, b) => a.Name.CompareTo(b.Name));
            return devices;
        }

        private bool IsGroupFolder(string itemType)
        {
            return itemType == GetDeviceGroupFolderName();
        }

        private bool IsGroup(string itemType)
        {
            if (deviceKind == Kind.Camera)
            {
                return itemType == "CameraGroup";
            }
            if (deviceKind == Kind.Speaker)
            {
                return itemType == "SpeakerGroup";
            }
            if (deviceKind == Kind.Output)
            {
                return itemType == "OutputGroup";
            }
            return false;
        }

        private bool IsDeviceFolder(string itemType)
        {
            if (deviceKind == Kind.Camera)
            {
                return itemType == "CameraFolder";
            }
            if (deviceKind == Kind.Speaker)
            {
                return itemType == "SpeakerFolder";
            }
            if (deviceKind == Kind.Output)
            {
                return itemType == "OutputFolder";
            }
            return false;
        }

        private bool IsDevice(string itemType)
        {
            return DeviceHelper.GetDeviceTypeKindName(deviceKind) == itemType;
        }

        private string GetDeviceGroupFolderName()
        {
            if (deviceKind == Kind.Camera)
            {
                return "CameraGroupFolder";
            }
            if (deviceKind == Kind.Speaker)
            {
                return "SpeakerGroupFolder";
            }
            if (deviceKind == Kind.Output)
            {
                return "OutputGroupFolder";
            }

            throw new NotImplementedException();
        }

        private IEnumerable<ConfigurationItem> GetItemChildren(ConfigurationItem item)
        {
            var children = item.ChildrenFilled ? item.Children : client.GetChildItems(item.Path);
            item.ChildrenFilled = true;
            item.Children = children;

            return children ?? (IEnumerable<ConfigurationItem>)new List<ConfigurationItem>();
        }

        private void GetDeviceHardwareDetails(ConfigurationItem hardwareItem, out string model, out string host, out int httpPort, out int httpsPort, out string userName)
        {
            httpPort = 80;
            httpsPort = 443;

            model = hardwareItem.Properties.FirstOrDefault(id => id.Key == "Model")?.Value;
            userName = hardwareItem.Properties.FirstOrDefault(id => id.Key == "UserName")?.Value;

            string deviceAddress = hardwareItem.Properties.FirstOrDefault(id => id.Key == "Address")?.Value;
            if (deviceAddress.StartsWith("https"))
            {
                host = DeviceHelper.GetHostFromAddress(deviceAddress, ref httpsPort);
            }
            else
            {
                host = DeviceHelper.GetHostFromAddress(deviceAddress, ref httpPort);
            }
        }

        private void GetDeviceDriverDetails(ConfigurationItem hardwareDriverSettings, out string modelName, out string firmwareVersion, out string serialNumber, out int httpsPort, out SecurityOptions securityOptions)
        {
            modelName = string.Empty;
            firmwareVersion = string.Empty;
            serialNumber = string.Empty;
            httpsPort = 443;
            securityOptions = SecurityOptions.None;

            foreach (Property property in hardwareDriverSettings.Children[0].Properties)
            {
                if (property.Key.StartsWith("hardware/MacAddress/"))
                {
                    serialNumber = property.Value;
                }
                else if (property.Key.StartsWith("hardware/FirmwareVersion/"))
                {
                    firmwareVersion = property.Value;
                }
                else if (property.Key.StartsWith("hardware/HTTPSEnabled/"))
                {
                    if (property.Value.ToLowerInvariant().Equals("yes"))
                    {
                        securityOptions |= SecurityOptions.ForceHttps;
                    }
                }
                else if (property.Key.StartsWith("hardware/HTTPSPort/"))
                {
                    httpsPort = int.Parse(property.Value);
                }
                else if (property.Key.StartsWith("hardware/AuthenticationType/"))
                {
                    if (property.Value == "Digest")
                    {
                        securityOptions |= SecurityOptions.ForceDigest;
                    }
                }
                else if (property.Key.StartsWith("hardware/HTTPSValidateCertificate/"))
                {
                    if (property.Value.ToLowerInvariant().Equals("yes"))
                    {
                        securityOptions |= SecurityOptions.ValidateCertificate;
                    }
                }
                else if (property.Key.StartsWith("hardware/HTTPSValidateHostname/"))
                {
                    if (property.Value.ToLowerInvariant().Equals("yes"))
                    {
                        securityOptions |= SecurityOptions.ValidateHostname;
                    }
                }
                else if (property.Key.StartsWith("hardware/DetectedModelName/"))
                {
                    modelName = property.Value;
                }
            }
        }
        private Device Device_OnDeviceDetailsRequest(object sender, EventArgs e)
        {
            // This function is called when its time to display the device details panel.  It will be called once and the device details
            // will be cached for future accesses.

            DeviceConfigurationItems deviceConfigurationItems = new DeviceConfigurationItems();
            Device device = (Device)sender;
            deviceConfigurationItems.PopulateConfigurationItems((FQID)device.UserData, true, false, null);

            GetDeviceDriverDetails(deviceConfigurationItems.HardwareSettingsConfigurationItem, out string modelName, out string firmwareVersion, out string serialNumber, out int httpsPort, out SecurityOptions securityOptions);
            string password = deviceConfigurationItems.GetPassword();

            return new Device(
                device.Name,
                device.Id,
                device.DeviceType,
                device.Host,
                GetRecordingServerHostName(deviceConfigurationItems),
                modelName,
                firmwareVersion,
                serialNumber,
                device.UserName,
                password,
                device.HttpPort,
                httpsPort,
                device.ParentFolder,
                device.RelatedFolders,
                securityOptions,
                device.UserData,
                device.DetailsRequestCallback, true);
        }

        private string GetRecordingServerHostName(DeviceConfigurationItems deviceConfigurationItems)
        {
            if (deviceConfigurationItems.IsInterconnected)
            {
                return deviceConfigurationItems.InterconnectedServerHost;
            }

            string recorderPath = deviceConfigurationItems.HardwareConfigurationItem.ParentPath.Split('/').FirstOrDefault();
            if (!string.IsNullOrEmpty(recorderPath))
            {
                string serverHostName = client.GetItem(recorderPath)?.Properties?.FirstOrDefault(p => p.Key == "HostName")?.Value;
                return serverHostName ?? string.Empty;
            }
            return string.Empty;
        }
    }
}
