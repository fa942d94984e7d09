/*
 * Walks the Configuration API tree of the management server to build a list of device records for
 * hardware whose model passes DeviceHelper's check, and counts matching, interconnected and other
 * hardware along the way. FindAll is the entry point: FillNodesCamera can first map camera group
 * folders to ids, then AddChildren recurses through recording server and hardware folders and
 * hands each hardware item to FillDeviceItems. Devices are created with cheap details and a
 * callback, and AddDeviceDetails later reads driver settings and the optional password on request.
 * One ConfigApiClient is shared by all instances, and each instance keeps a device list and a
 * folder map. DeviceFinder2Settings holds read-only options.
 */
using Telvonex.LoggerRegistryConfig;
using Telvonex.OptimizerCommon.Network;
using Telvonex.OptimizerCommon.Administration;
using Telvonex.OptimizerCommon.Administration.MipSdk;
using Telvonex.OptimizerCommon.Network;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.ServiceModel;
using VideoOS.ConfigurationAPI;
using VideoOS.Platform;

namespace Telvonex.OptimizerCommon.Util
{
    /// <summary>
    /// This class is used to find the different Telvonex devices in the Recording Server
    /// </summary>
    [Localizable(false)]
    public class DeviceFinder
    {
        /// <summary>
        /// Shared by all instances and created only by the first constructor call, so the server
        /// address and port are fixed at that point for every later instance.
        /// </summary>
        private static ConfigApiClient client;

        /// <summary>
        /// Collects devices during one FindAll pass; FindAll copies and then clears it, so the next
        /// pass starts empty.
        /// </summary>
        private readonly List<Device> deviceList = new List<Device>();
        /// <summary>
        /// Maps a Guid taken from a parent path to the chain of folders above it. TraverseFolders
        /// fills it and GetRelatedFolders reads it. Nothing in this class clears it, so entries
        /// remain across FindAll calls on the same instance.
        /// </summary>
        private readonly Dictionary<Guid, List<FolderData>> deviceFolderDictionary = new Dictionary<Guid, List<FolderData>>();
        private readonly bool getPassword;
        private readonly bool getFolderInfo;

        /// <summary>
        /// Held as doubles because they go straight into the metrics dictionary in FindAll; each
        /// FindAll resets them to zero.
        /// </summary>
        private double telvonexDeviceCount;
        private double nonTelvonexDeviceCount;
        private double interconnectedDeviceCount;

        /// <summary>
        /// Constructor
        /// </summary>
        public DeviceFinder(bool getPassword, bool getFolderInfo = false)
        {
            // Initialize must run before any GetItem or GetChildItems call made through the shared
            // client.
            if (client == null)
            {
                client = new ConfigApiClient()
                {
                    ServerAddress = VideoOS.Platform.EnvironmentManager.Instance.MasterSite.ServerId.ServerHostname,
                    Serverport = VideoOS.Platform.EnvironmentManager.Instance.MasterSite.ServerId.Serverport
                };
                client.Initialize();
            }
            // getPassword only affects lazy detail loading through the device callback, not the
            // FindAll walk itself.
            this.getPassword = getPassword;
            this.getFolderInfo = getFolderInfo;
        }

        /// <summary>
        /// Finds all devices below the given configuration path
        /// </summary>
        public IList<Device> FindAll(string path = "/", bool trackDevices = false)
        {
            // Elapsed time is measured apart from the tracker so it can be logged; trackDevices
            // only controls whether the counts are sent.
            var startTime = DateTime.Now;
            var measureTrace = Tracker.Instance.StartMeasureOperation("Find All Devices");

            telvonexDeviceCount = 0;
            nonTelvonexDeviceCount = 0;
            interconnectedDeviceCount = 0;

            FillNodesCamera(path);

            TimeSpan deltaTime = DateTime.Now - startTime;

            // A copy is returned so the caller's list is not affected when the field is cleared
            // and reused by the next pass.
            var deviceList = this.deviceList.ToList();
            this.deviceList.Clear();
            Tracker.Instance.StopMeasureOperation(measureTrace);
            Log.Info("Found {0} devices in {1} seconds", deviceList.Count, deltaTime.TotalSeconds);

            if (trackDevices)
            {
                // Counts describe the pass that just finished; for example, 3 matching, 5 other
                // and 1 interconnected hardware items give 3, 5 and 1.
                var metrics = new Dictionary<string, double>
                {
                    { "TelvonexDeviceCount", telvonexDeviceCount },
                    { "OtherDeviceCount", nonTelvonexDeviceCount },
                    { "InterconnectedDeviceCount", interconnectedDeviceCount },
                };
                Tracker.Instance.TrackEvent("Site Info", null, metrics);
            }

            return deviceList;
        }

        /// <summary>
        /// Recurses depth first through recording server and hardware folders, and skips any other
        /// item type together with its whole subtree. Hardware items are leaves here: they become
        /// devices instead of being descended into.
        /// </summary>
        private void AddChildren(ConfigurationItem item)
        {
            if (item == null)
                return;

            // Children fetched from the server are stored back on the item with ChildrenFilled
            // set. A later walk over the same item, such as AddChildren after GetFolders on the
            // root, reuses them instead of calling the server again.
            var children = item.ChildrenFilled ? item.Children : client.GetChildItems(item.Path);
            item.ChildrenFilled = true;
            item.Children = children;
            if (children != null)
            {
                foreach (var childItem in children)
                {
                    if (childItem.ItemType == "RecordingServerFolder" ||
                        childItem.ItemType == "RecordingServer" ||
                        childItem.ItemType == "HardwareFolder" ||
                        childItem.ItemType == "Hardware")
                    {
                        if (childItem.ItemType == "Hardware")
                        {
                            // Errors are tracked per hardware item, so one failing device does not
                            // stop the rest of the walk.
                            try
                            {
                                FillDeviceItems(childItem);
                            }
                            catch (Exception ex)
                            {
                                Tracker.Instance.TrackError("Fill Nodes Error", ex);
                            }
                        }
                        else
                        {
                            AddChildren(childItem);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Walks camera group folders and groups below item. A CameraFolder ends the walk for that
        /// branch, and TraverseFolders records its contents against folder, the group that owns it.
        /// </summary>
        private void GetFolders(ConfigurationItem item, FolderData folder, List<FolderData> folderList)
        {
            if (item == null)
                return;

            var children = item.ChildrenFilled ? item.Children : client.GetChildItems(item.Path);
            item.ChildrenFilled = true;
            item.Children = children;
            if (children != null)
            {
                foreach (var childItem in children)
                {
                    if (childItem.ItemType == "CameraGroupFolder" || childItem.ItemType == "CameraGroup" || childItem.ItemType == "CameraFolder")
                    {
                        if (childItem.ItemType == "CameraFolder")
                        {
                            TraverseFolders(childItem.Path, folder, folderList);
                        }
                        else
                        {
                            AddFolderInfo(childItem, folderList);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For a CameraGroup, this adds a FolderData entry to the shared folderList. It then
        /// continues with a second FolderData for the same item as the current folder, so folders
        /// found below are linked to this group. Any other type recurses with no current folder.
        /// </summary>
        private void AddFolderInfo(ConfigurationItem childItem, List<FolderData> folderList)
        {
            if (childItem.ItemType == "CameraGroup")
            {
                // A group directly under the root group folder starts a new chain, so entries from
                // earlier top-level groups are dropped before it is added.
                if (childItem.ParentPath.Equals("/CameraGroupFolder"))
                {
                    folderList.Clear();
                }

                folderList.Add(new FolderData(childItem, folderList));
                var folder = new FolderData(childItem, folderList);
                GetFolders(childItem, folder, folderList);
            }
            else
            {
                GetFolders(childItem, null, folderList);
            }
        }

        /// <summary>
        /// Fetches the children of a camera folder without caching them and records, for each
        /// child, the folder chain ending at folder. The key is the text between the first '[' and
        /// ']' of the child's ParentPath, parsed as a Guid. For example, "X[id]/Y" splits into "X",
        /// "id" and "/Y". Parsing throws if that text is not a Guid or the brackets are absent.
        /// </summary>
        private void TraverseFolders(string path, FolderData folder, List<FolderData> folderList)
        {
            var children = client.GetChildItems(path);
            foreach (var childItem in children)
            {
                char[] MyChar = { '[', ']' };
                string[] parentId = (childItem.ParentPath).Split(MyChar);

                if (deviceFolderDictionary.ContainsKey(new Guid(parentId[1])))
                {
                    var subFolders = GetSubFolderList(folder, folderList);
                    // When several children yield the same key, their chains are merged with
                    // Union, which drops entries that are equal under FolderData's equality.
                    deviceFolderDictionary[new Guid(parentId[1])] = deviceFolderDictionary[new Guid(parentId[1])].Union(subFolders).ToList();
                }
                else
                {
                    var subFolders = GetSubFolderList(folder, folderList);
                    deviceFolderDictionary.Add(new Guid(parentId[1]), subFolders);
                }
            }
        }

        /// <summary>
        /// Rebuilds the ancestry of folder by scanning folderList from the end and following
        /// ParentId links, so the result runs from folder up to the top group. Example: list A, B
        /// (parent A), C (parent B) with folder carrying C's Id. C matches and the target becomes
        /// B, then B matches, then A, giving C, B, A. Because the scan is a single backward pass, a
        /// parent is found only if it sits earlier in the list than its child. AddFolderInfo keeps
        /// this order by adding parents first. folder must not be null.
        /// </summary>
        private List<FolderData> GetSubFolderList(FolderData folder, List<FolderData> folderList)
        {
            var subFolder = new List<FolderData>();
            var currentFolder = folder.Id;
            foreach (var folderinfo in folderList.AsEnumerable().Reverse())
            {
                if (folderinfo.Id == currentFolder)
                {
                    subFolder.Add(folderinfo);
                    currentFolder = folderinfo.ParentId;
                }
            }
            return subFolder;
        }

        /// <summary>
        /// Builds a fully loaded copy of device. Stored values are kept unless the serial number is
        /// empty; in that case model, firmware, serial, HTTPS port and security options all come
        /// from the driver settings. A UserName property on the item overrides the stored user
        /// name.
        /// </summary>
        private Device AddDeviceDetails(Device device, ConfigurationItem item, bool getPassword)
        {
            var serialNumber = device.SerialNumber;
            var firmwareVersion = device.FirmwareVersion;
            var httpsPort = device.HttpsPort;
            var userName = device.UserName;
            var modelName = device.Model;
            var securityOptions = device.SecurityOptions;

            var deviceId = string.Empty;
            string password = string.Empty;
            foreach (VideoOS.ConfigurationAPI.Property prop in item.Properties)
            {
                if (prop.Key == "Id")
                {
                    deviceId = prop.Value;
                }
                else if (prop.Key == "UserName")
                {
                    userName = prop.Value;
                }
            }

            if (serialNumber == null || serialNumber == string.Empty)
            {
                GetDeviceDetails(deviceId, out modelName, out firmwareVersion, out serialNumber, out httpsPort, out var secureOptions);
                securityOptions = secureOptions;
            }

            // A failure here is logged and leaves the password empty, so the device is still
            // returned.
            if (getPassword)
            {
                try
                {
                    password = Utility.GetPassword(item, client);
                }
                catch (Exception ex)
                {
                    Log.Error("Failed to get password for {0}: {1}", device.Address, ex.Message);
                }
            }

            // The same callback is passed on, and deviceDetailsLoaded is true so the new record
            // counts as having its details.
            return new Device(
                device.Name, 
                device.Id, 
                device.DeviceType, 
                device.Host, 
                string.Empty, 
                modelName, 
                firmwareVersion, 
                serialNumber, 
                userName, 
                password, 
                device.HttpPort, 
                httpsPort, 
                null,
                GetRelatedFolders(item),
                securityOptions,
                item,
                device.DetailsRequestCallback,
                deviceDetailsLoaded: true);
        }

        /// <summary>
        /// Callback given to each device created in FillDeviceItems. It expects sender to be the
        /// Device and its UserData to hold the hardware ConfigurationItem. It returns a new record
        /// instead of changing the sender.
        /// </summary>
        private Device Device_OnDeviceDetailsRequest(object sender, EventArgs e)
        {
            var d = (Device)sender;

            var item = (ConfigurationItem)d.UserData;

            return AddDeviceDetails(d, item, getPassword);
        }

        /// <summary>
        /// Turns one hardware item into a device record if its model passes the check, and
        /// otherwise only counts it. Ports default to 80 and 443. An address starting with "https"
        /// puts its parsed port into httpsPort, and any other address puts it into port.
        /// </summary>
        private void FillDeviceItems(ConfigurationItem item)
        {
            var deviceName = string.Empty;
            var modelName = string.Empty;
            var hostName = string.Empty;
            var deviceId = string.Empty;
            var port = 80;
            var userName = string.Empty;
            var firmwareVersion = string.Empty;
            var serialNumber = string.Empty;
            var deviceType = DeviceType.Generic;
            var httpsPort = 443;
            SecurityOptions? securityOptions = null;

            deviceName = item.DisplayName;

            foreach (VideoOS.ConfigurationAPI.Property prop in item.Properties)
            {
                if (prop.Key == "Address")
                {
                    if (prop.Value.StartsWith("https"))
                    {
                        hostName = DeviceHelper.GetHostFromAddress(prop.Value, ref httpsPort);
                    }
                    else
                    { 
                        hostName = DeviceHelper.GetHostFromAddress(prop.Value, ref port);
                    }
                }
                else if (prop.Key == "Model")
                {
                    modelName = prop.Value;
                }
                else if (prop.Key == "Id")
                {
                    deviceId = prop.Value;
                }
                else if (prop.Key == "UserName")
                {
                    userName = prop.Value;
                }
            }

            // Driver settings are read only when the item has no Model property. This also
            // replaces httpsPort with the driver value or 443, overwriting any port taken from an
            // https address.
            if (modelName.Equals(string.Empty))
            {
                GetDeviceDetails(deviceId, out modelName, out firmwareVersion, out serialNumber, out httpsPort, out var secOptions);
                securityOptions = secOptions;
            }

            // isInterconnected matters only when the model is not a match, so each hardware item
            // raises exactly one of the three counters.
            var isTelvonexDevice = DeviceHelper.IsTelvonexDevice(modelName, out deviceType, out var isInterconnected);

            if (isTelvonexDevice)
            {
                telvonexDeviceCount++;
                // The record starts with deviceDetailsLoaded false, and the callback fills in the
                // remaining details later through AddDeviceDetails. Folder links come from
                // deviceFolderDictionary, so they are present only if folder info was gathered
                // earlier.
                Device device = new Device(deviceName, item.Path, deviceType, hostName, string.Empty, modelName, firmwareVersion, serialNumber, userName, string.Empty, port, httpsPort, 
                                           null,
                                           GetRelatedFolders(item),
                                           securityOptions,
                                           item,
                                           new DeviceDetailsEventHandler(Device_OnDeviceDetailsRequest),
                                           deviceDetailsLoaded: false);
                deviceList.Add(device);
            }
            else if (isInterconnected)
            {
                interconnectedDeviceCount++;
            }
            else
            {
                nonTelvonexDeviceCount++;
            }
        }


        /// <summary>
        /// Looks up folder chains by the Guid in the item's Id property. A missing Id or an unknown
        /// key gives an empty list, while an Id that is not a Guid makes the Guid constructor
        /// throw.
        /// </summary>
        private List<FolderData> GetRelatedFolders(ConfigurationItem item)
        {
            var prop = item.Properties.FirstOrDefault(c => c.Key == "Id");
            if (prop != null && deviceFolderDictionary.ContainsKey(new Guid(prop.Value)))
            {
                return deviceFolderDictionary[new Guid(prop.Value)];
            }
            else
            {
                return new List<FolderData>();
            }
        }

        /// <summary>
        /// If GetItem fails, the error is logged and recorders stays null. Both walks then return
        /// at once and FindAll reports zero devices.
        /// </summary>
        private void FillNodesCamera(string path)
        {
            ConfigurationItem recorders = null;

            try
            {
                recorders = client.GetItem(path);
            }
            catch (Exception ex)
            {
                Log.Error("Unable to build treeView", ex);
            }

            try
            {
                // Folder info must be collected before AddChildren, because FillDeviceItems reads
                // deviceFolderDictionary through GetRelatedFolders when it creates each device.
                // Each pass uses a fresh folder list.
                if (getFolderInfo)
                {
                    List<FolderData> folderList = new List<FolderData>();
                    GetFolders(recorders, null, folderList);
                }

                AddChildren(recorders);
            }
            catch (FaultException<VideoOS.ConfigurationAPI.ConfigurationFaultException.ServerExceptionFault> ex) when (ex.Message.ToLowerInvariant().Contains("guid"))
            {
                // This ends the pass early, but devices already added stay in deviceList and
                // FindAll still returns them. Other exceptions are tracked and end the pass the
                // same way.
                Log.Error("Unrecognized Guid Format In GetDeviceDetails");
                return;
            }
            catch (Exception ex)
            {
                Tracker.Instance.TrackError("Fill Nodes Error", ex);
            }
        }

        /// <summary>
        /// Reads the first child of the hardware's driver settings and picks values by key prefix.
        /// Every output has a default (empty strings, port 443, no security options) that stays
        /// when its key is missing. Security flags are combined with OR, so HTTPSEnabled "yes" plus
        /// AuthenticationType "Digest" gives ForceHttps | ForceDigest. The MAC address is stored as
        /// the serial number.
        /// </summary>
        private void GetDeviceDetails(string deviceId, out string modelName, out string firmwareVersion, out string serialNumber, out int httpsPort, out SecurityOptions securityOptions)
        {
            modelName = string.Empty;
            serialNumber = string.Empty;
            firmwareVersion = string.Empty;
            httpsPort = 443;
            securityOptions = SecurityOptions.None;

            try
            {
                var driverSettings = client.GetItem($"HardwareDriverSettings[{deviceId}]");
                // Throws if the settings item has no children, and int.Parse below throws on a
                // non-numeric port; neither case is caught in this method.
                foreach (VideoOS.ConfigurationAPI.Property prop in driverSettings.Children[0].Properties)
                {
                    if (prop.Key.StartsWith("hardware/MacAddress/"))
                    {
                        serialNumber = prop.Value;
                    }
                    else if (prop.Key.StartsWith("hardware/FirmwareVersion/"))
                    {
                        firmwareVersion = prop.Value;
                    }
                    else if (prop.Key.StartsWith("hardware/HTTPSEnabled/"))
                    {
                        // Yes/no values are compared without regard to case, but the
                        // authentication type must match "Digest" exactly.
                        if (prop.Value.ToLowerInvariant().Equals("yes"))
                        {
                            securityOptions |= SecurityOptions.ForceHttps;
                        }
                    }
                    else if (prop.Key.StartsWith("hardware/HTTPSPort/"))
                    {
                        httpsPort = int.Parse(prop.Value);
                    }
                    else if (prop.Key.StartsWith("hardware/AuthenticationType/"))
                    {
                        if (prop.Value == "Digest")
                        {
                            securityOptions |= SecurityOptions.ForceDigest;
                        }
                    }
                    else if (prop.Key.StartsWith("hardware/HTTPSValidateCertificate/"))
                    {
                        if (prop.Value.ToLowerInvariant().Equals("yes"))
                        {
                            securityOptions |= SecurityOptions.ValidateCertificate;
                        }
                    }
                    else if (prop.Key.StartsWith("hardware/HTTPSValidateHostname/"))
                    {
                        if (prop.Value.ToLowerInvariant().Equals("yes"))
                        {
                            securityOptions |= SecurityOptions.ValidateHostname;
                        }
                    }
                    else if (prop.Key.StartsWith("hardware/DetectedModelName/"))
                    {
                        modelName = prop.Value;
                    }
                }
            }
            catch (FaultException<VideoOS.ConfigurationAPI.ConfigurationFaultException.ServerExceptionFault> ex)
            {
                // The fault is rethrown after an optional tracking event. From FillDeviceItems it
                // is caught per hardware item in AddChildren, and from AddDeviceDetails it reaches
                // whoever invoked the device callback.
                if (ex.Message.ToLowerInvariant().Contains("guid"))
                {
                    Tracker.Instance.TrackEvent($"Unrecognized Guid Format In GetDeviceDetails");
                }

                throw;
            }
        }
    }

    /// <summary>
    /// This class for settings for DeviceFinder
    /// </summary>
    public class DeviceFinder2Settings
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="preloadItemTypes">List of item types to preload.</param>
        /// <param name="onlyCamera1">Set true to filter out channels not ending with "Cam 1".</param>
        /// <param name="getPassword">Set true to get the password.</param>
        public DeviceFinder2Settings(List<string> preloadItemTypes = null, bool onlyCamera1 = false, bool getPassword = false)
        {
            // A null list becomes an empty one, so PreloadItemTypes is never null.
            PreloadItemTypes = preloadItemTypes ?? new List<string>();
            OnlyCamera1 = onlyCamera1;
            GetPassword = getPassword;
        }

        /// <summary>
        /// List of item types to preload.
        /// </summary>
        public List<string> PreloadItemTypes { get; }

        /// <summary>
        /// Client should only get hardware info for device channel with display name ending with "Cam 1".
        /// </summary>
        public bool OnlyCamera1 { get; }

        /// <summary>
        /// Client should get password.
        /// </summary>
        public bool GetPassword { get; }
    }
}
