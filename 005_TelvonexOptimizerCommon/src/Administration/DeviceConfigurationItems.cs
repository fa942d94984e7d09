/*
 * Resolves the Configuration API items for a device or hardware: hardware, hardware driver
 * settings, device and device driver settings. They are reached from an FQID or a given hardware
 * item and kept in public properties. Clients sit in static caches keyed "host:port" that all
 * instances share, and each instance keeps the last key it used so GetPassword can find that
 * client again. When the hardware model contains "ICPDriverXPCO", the Address is parsed into a
 * host and port and the items are re-read from that server through a second cache, which replaces
 * the local hardware item.
 */
using Telvonex.OptimizerCommon.Administration.MipSdk;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using Telvonex.LoggerRegistryConfig;
using Telvonex.OptimizerCommon.Util;

namespace Telvonex.OptimizerCommon.Administration
{
    [Localizable(false)]
    public class DeviceConfigurationItems
    {
        /// <summary>
        /// Direct-server clients keyed "host:port"; static, so every instance and thread shares
        /// them, and nothing in this class removes an entry.
        /// </summary>
        private static readonly ConcurrentDictionary<string, ConfigApiClient> ConfigApiClients =
            new ConcurrentDictionary<string, ConfigApiClient>();

        /// <summary>
        /// Interconnected-server clients, added only by InterconnectedCommunication under the host
        /// and port parsed from the hardware's Address property.
        /// </summary>
        private static readonly ConcurrentDictionary<string, ConfigApiClient> InterconnectedConfigApiClients =
            new ConcurrentDictionary<string, ConfigApiClient>();

        private readonly SiteFinder siteFinder;
        /// <summary>
        /// Key of the direct client this instance last registered or looked up; GetPassword uses it
        /// when IsInterconnected is false.
        /// </summary>
        private string lastConfigApiClientsKey;
        private string lastInterconnectedConfigApiClientsKey;

        public DeviceConfigurationItems()
        {
            siteFinder = new SiteFinder();
        }

        public VideoOS.ConfigurationAPI.ConfigurationItem HardwareConfigurationItem { get; private set; }

        public VideoOS.ConfigurationAPI.ConfigurationItem HardwareSettingsConfigurationItem { get; private set; }

        public VideoOS.ConfigurationAPI.ConfigurationItem DeviceSettingsConfigurationItem { get; private set; }

        public VideoOS.ConfigurationAPI.ConfigurationItem DeviceConfigurationItem { get; private set; }

        public bool IsInterconnected { get; private set; }

        public string InterconnectedServerHost { get; private set; }

        public int InterconnectedServerPort { get; private set; }

        /// <summary>
        /// Picks the interconnected cache when IsInterconnected is true, else the direct cache, and
        /// reads the password of HardwareConfigurationItem through the client under this instance's
        /// last key. Without a populated hardware item and a cached key it throws instead.
        /// </summary>
        public string GetPassword()
        {
            if (HardwareConfigurationItem != null)
            {
                if (!IsInterconnected)
                {
                    if (!string.IsNullOrEmpty(lastConfigApiClientsKey)
                        && ConfigApiClients.ContainsKey(lastConfigApiClientsKey))
                    {
                        return Utility.GetPassword(HardwareConfigurationItem,
                            ConfigApiClients[lastConfigApiClientsKey]);
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(lastInterconnectedConfigApiClientsKey)
                        && InterconnectedConfigApiClients.ContainsKey(lastInterconnectedConfigApiClientsKey))
                    {
                        return Utility.GetPassword(HardwareConfigurationItem,
                            InterconnectedConfigApiClients[lastInterconnectedConfigApiClientsKey]);
                    }
                }
            }

            throw new Exception("PopulateConfigurationItems must be called before GetPassword");
        }

        /// <summary>
        /// Fill the ConfigurationItems based on the deviceKind. Use it when calling fromm pages not related to EditDevicePage.
        /// </summary>
        public void PopulateConfigurationItems(VideoOS.ConfigurationAPI.ConfigurationItem hardwareItem, Guid deviceKind, Guid deviceId,
            ConfigApiClient client, bool fillHardwareSettings = false, bool fillDeviceSettings = false)
        {
            try
            {
                // Resolving the kind name first makes an unsupported kind throw
                // NotImplementedException before any property changes; the catch below logs and
                // rethrows it.
                string deviceKindName = DeviceHelper.GetDeviceTypeKindName(deviceKind);
                HardwareConfigurationItem = hardwareItem;
                // Caches the given client under its own address for GetPassword; if another client
                // is already stored under that key, TryAdd keeps the stored one.
                SetupConfigApiClient(client);
                if (fillHardwareSettings)
                {
                    // The hardware's "Id" property names its driver settings item, e.g. Id "abc"
                    // gives "HardwareDriverSettings[abc]"; a missing Id leaves the brackets empty.
                    string id = hardwareItem.Properties.FirstOrDefault(p => p.Key.Equals("Id"))?.Value;
                    HardwareSettingsConfigurationItem = client.GetItem($"HardwareDriverSettings[{id}]");
                }

                //6. Device driver settings
                PopulateDeviceSettingsConfigurationItem(client, deviceId, deviceKindName, fillHardwareSettings,
                    fillDeviceSettings);
            }

            catch (Exception e)
            {
                Log.Error("Failed to create valid configurationItems", e);
                throw;
            }
        }

        /// <summary>
        /// Loads the hardware item and, for non-hardware kinds, the device item. For an
        /// interconnected model it also loads device driver settings, but from the same client. The
        /// Address is not parsed, so InterconnectedServerHost and Port are left unchanged.
        /// </summary>
        public void PopulateModelAndChannel22R3Required(VideoOS.Platform.FQID device, ConfigApiClient client = null)
        {
            client = GetConfigApiClientForDevice(device, client);
            string deviceKindName = DeviceHelper.GetDeviceTypeKindName(device.Kind);

            //1. Hardware configuration item
            PopulateHardwareConfigurationItem(client, device, deviceKindName, false);

            if (!deviceKindName.Equals("Hardware")) //No need to go through all this for a hardware
                PopulateModelAndChannel(client, device.ObjectId, deviceKindName);
        }

        /// <summary>
        /// Chooses or registers a client, loads the hardware through the device's parent path,
        /// then, for non-hardware kinds, loads the device items, going through the interconnected
        /// server when the model asks for it. Kind must be Hardware, Camera, Speaker or Output.
        /// </summary>
        public void PopulateConfigurationItems(VideoOS.Platform.FQID device, bool fillHardwareSettings = false,
            bool fillDeviceSettings = false, ConfigApiClient client = null)
        {
            try
            {
                client = GetConfigApiClientForDevice(device, client);
                string deviceKindName = DeviceHelper.GetDeviceTypeKindName(device.Kind);

                //1. Hardware configuration item
                PopulateHardwareConfigurationItem(client, device, deviceKindName, fillHardwareSettings);

                if (!deviceKindName.Equals("Hardware")) //No need to go through all this for a hardware
                {
                    //2. Hardware settings
                    //3. Device driver settings
                    PopulateDeviceSettingsConfigurationItem(client, device.ObjectId, deviceKindName, fillHardwareSettings,
                        fillDeviceSettings);
                }
            }
            catch (Exception e)
            {
                Log.Error("Failed to create a valid DeviceConfigurationItems instance", e);
                throw;
            }
        }

        /// <summary>
        /// Without a client, the FQID's server id selects or creates a cached one and updates
        /// lastConfigApiClientsKey; a supplied client is registered under its own address instead.
        /// </summary>
        private ConfigApiClient GetConfigApiClientForDevice(VideoOS.Platform.FQID device, ConfigApiClient client)
        {
            if (client == null)
            {
                var id = siteFinder.GetServerIdFromFqid(device);
                client = GetConfigApiClient(id.ServerHostname, id.Serverport);
            }
            else
            {
                SetupConfigApiClient(client);
            }

            return client;
        }

        private void PopulateDeviceSettingsConfigurationItem(ConfigApiClient client, Guid deviceGuid, string kind,
            bool fillHardwareSettings, bool fillDeviceSettings)
        {
            //2. Hardware setting and
            //3. Device driver settings
            //Also check if connected through interconnected hub
            string model = HardwareConfigurationItem?.Properties?.FirstOrDefault(p => p.Key == "Model")?.Value;
            // A model containing "ICPDriverXPCO" marks the hardware as interconnected. Any failure
            // in this branch, from address parsing to remote reads, reaches the caller as
            // InterconnectedException wrapping the original.
            if (!string.IsNullOrEmpty(model) && model.Contains("ICPDriverXPCO"))
            {
                IsInterconnected = true;
                try
                {
                    (string, int) serverData = GetInterconnectedHostAndPort(
                        HardwareConfigurationItem
                            .Properties.FirstOrDefault(p => p.Key == "Address")?.Value);
                    InterconnectedServerHost = serverData.Item1;
                    InterconnectedServerPort = serverData.Item2;
                    PopulateInterconnectedDeviceSettings(client, deviceGuid, kind, fillHardwareSettings,
                        fillDeviceSettings);
                }
                catch (Exception e)
                {
                    throw new InterconnectedException("Could not get device settings from interconnected server", e);
                }
            }
            else
            {
                IsInterconnected = false;
                // The item path is the kind name plus the device GUID in brackets, e.g. a camera
                // gives "Camera[" + guid + "]".
                DeviceConfigurationItem = client.GetItem(kind + "[" + deviceGuid + "]");
                if (fillDeviceSettings)
                {
                    DeviceSettingsConfigurationItem =
                        client.GetItem("DeviceDriverSettings[" + deviceGuid + "]");
                }
            }
        }

        private void SetupConfigApiClient(ConfigApiClient client)
        {
            // Records the client's host:port as this instance's direct key; the client is cached
            // only if that key has no entry yet.
            lastConfigApiClientsKey = client.ServerAddress + ":" + client.Serverport;
            ConfigApiClients.TryAdd(lastConfigApiClientsKey, client);
        }

        private void PopulateHardwareConfigurationItem(ConfigApiClient client, VideoOS.Platform.FQID device, string kind,
            bool fillHardwareSettings)
        {
            //Get Hardware through the device parentPath
            string[] split = client.GetItem(kind + "[" + device.ObjectId + "]").ParentPath.Split('[', ']');
            HardwareConfigurationItem = client.GetItem("Hardware[" + split[1] + "]");

            if (fillHardwareSettings)
            {
                HardwareSettingsConfigurationItem = client.GetItem("HardwareDriverSettings[" + split[1] + "]");
            }
        }

        private void PopulateModelAndChannel(ConfigApiClient client, Guid deviceGuid, string kind)
        {
            //2. HardWare
            //3. Device
            //Also check if connected through interconnected hub
            string model = HardwareConfigurationItem?.Properties?.FirstOrDefault(p => p.Key == "Model")?.Value;
            // Both branches read from the client passed in and set IsInterconnected; only the
            // interconnected branch also fills DeviceSettingsConfigurationItem.
            if (!string.IsNullOrEmpty(model) && model.Contains("ICPDriverXPCO"))
            {
                IsInterconnected = true;
                ConfigApiClient interconnectedConfigurationApiClient = client;

                DeviceConfigurationItem = interconnectedConfigurationApiClient.GetItem(kind + "[" + deviceGuid + "]");
                DeviceSettingsConfigurationItem =
                    interconnectedConfigurationApiClient.GetItem("DeviceDriverSettings[" + deviceGuid + "]");
                return;
            }

            IsInterconnected = false;
            DeviceConfigurationItem = client.GetItem(kind + "[" + deviceGuid + "]");
        }

        private (string, int) GetInterconnectedHostAndPort(string address)
        {
            if (string.IsNullOrEmpty(address))
                return (string.Empty, 0);
            int port = 0;
            string host = DeviceHelper.GetHostFromAddress(address, ref port);
            return (host, port);
        }

        /// <summary>
        /// Computes the interconnected host and port again. The remote device id is read from the
        /// first child of the local DeviceDriverSettings item: the first property whose key
        /// contains "DeviceID", or null if none. A settings item without children makes Children[0]
        /// throw.
        /// </summary>
        private void PopulateInterconnectedDeviceSettings(ConfigApiClient client, Guid device, string kind,
            bool fillHardwareSettings, bool fillDeviceSettings)
        {
            //First Get host and port to know where to log in
            (string, int) serverData = GetInterconnectedHostAndPort(
                HardwareConfigurationItem
                    .Properties.FirstOrDefault(p => p.Key == "Address")?.Value);

            this.InterconnectedServerHost = serverData.Item1;
            this.InterconnectedServerPort = serverData.Item2;

            //Then get the deviceId
            string interconnectedDeviceId = client
                .GetItem("DeviceDriverSettings[" + device + "]")
                .Children[0]
                .Properties
                .FirstOrDefault(p => p.Key.Contains("DeviceID"))
                ?.Value;

            InterconnectedCommunication(kind, InterconnectedServerHost, InterconnectedServerPort, interconnectedDeviceId,
                fillHardwareSettings, fillDeviceSettings);
        }

        /// <summary>
        /// Gets or creates the cached client for the interconnected server, reads the remote device
        /// item and then, through its ParentPath, the remote hardware. HardwareConfigurationItem is
        /// replaced by the remote hardware, so a later GetPassword uses this client and acts on the
        /// remote hardware. Errors are logged with host:port and rethrown.
        /// </summary>
        private void InterconnectedCommunication(string kind, string interconnectedHost, int interconnectedPort,
            string interconnectedDeviceId, bool fillHardwareSettings, bool fillDeviceSettings)
        {
            try
            {
                lastInterconnectedConfigApiClientsKey = interconnectedHost + ":" + interconnectedPort;
                ConfigApiClient interconnectedConfigurationApiClient;
                if (InterconnectedConfigApiClients.ContainsKey(lastInterconnectedConfigApiClientsKey))
                {
                    interconnectedConfigurationApiClient =
                        InterconnectedConfigApiClients[lastInterconnectedConfigApiClientsKey];
                }
                else
                {
                    interconnectedConfigurationApiClient = CreateConfigApiClient(interconnectedHost, interconnectedPort);
                    InterconnectedConfigApiClients.TryAdd(lastInterconnectedConfigApiClientsKey,
                        interconnectedConfigurationApiClient);
                }

                VideoOS.ConfigurationAPI.ConfigurationItem deviceItem = interconnectedConfigurationApiClient
                    .GetItem(kind + "[" + interconnectedDeviceId + "]");
                // Same bracket split as for local hardware: split[1] is the remote hardware id
                // taken from the device's ParentPath.
                string[] split = deviceItem.ParentPath.Split('[', ']');
                VideoOS.ConfigurationAPI.ConfigurationItem hwItem =
                    interconnectedConfigurationApiClient.GetItem("Hardware[" + split[1] + "]");
                DeviceConfigurationItem = deviceItem;
                HardwareConfigurationItem = hwItem;
                if (fillHardwareSettings)
                {
                    HardwareSettingsConfigurationItem =
                        interconnectedConfigurationApiClient.GetItem("HardwareDriverSettings[" + split[1] + "]");
                }

                //5. Device driver settings
                if (fillDeviceSettings)
                {
                    DeviceSettingsConfigurationItem =
                        interconnectedConfigurationApiClient.GetItem("DeviceDriverSettings[" + interconnectedDeviceId +
                                                                     "]");
                }
            }
            catch (Exception ex)
            {
                Log.Error("Could not retrieve settings from interconnected server" +
                          string.Format(" {0}:{1}", interconnectedHost, interconnectedPort), ex);
                throw;
            }
        }

        /// <summary>
        /// Sets this instance's direct key to host:port, then returns the cached client or creates,
        /// initializes and caches a new one.
        /// </summary>
        private ConfigApiClient GetConfigApiClient(string host, int port)
        {
            lastConfigApiClientsKey = host + ":" + port;

            if (!ConfigApiClients.TryGetValue(lastConfigApiClientsKey, out ConfigApiClient configApiClient))
            {
                configApiClient = CreateConfigApiClient(host, port);
                ConfigApiClients.TryAdd(lastConfigApiClientsKey, configApiClient);
            }

            return configApiClient;
        }

        private ConfigApiClient CreateConfigApiClient(string host, int port)
        {
            Log.Info(string.Format("Create configApiClient: {0}:{1}", host, port));
            var configApiClient = new ConfigApiClient
            {
                ServerAddress = host,
                Serverport = port
            };
            // Initialize runs before the new client is returned or cached, so if it throws nothing
            // is stored.
            configApiClient.Initialize();
            return configApiClient;
        }
    }

    [Localizable(false)]
    internal class DeviceHelper
    {
        /// <summary>
        /// Matched against the lowercased model name. Groups 2, 4 and 6 capture the letter code:
        /// "telvonex p1375" gives "p", "telvonexp8221" gives "p", and "telvonex telvonex c1" gives
        /// "c". Groups 7 and 8 match a name followed by digits only. One alternative wins per
        /// match, so at most one of groups 2, 4 and 6 is filled.
        /// </summary>
        private static System.Text.RegularExpressions.Regex modelRegex =
            new System.Text.RegularExpressions.Regex(
                "(telvonex ([a-z]{1,2})\\d)|(telvonex(p)8221)|(telvonex telvonex ([a-z])\\d)|(telvonex \\d+)|(telvonex\\d+)",
                System.Text.RegularExpressions.RegexOptions.Compiled);

        private static System.Text.RegularExpressions.Regex addressRegex =
            new System.Text.RegularExpressions.Regex("(?:(https*://))*([^:^/]+)(?::([0-9]+))*/*$",
                System.Text.RegularExpressions.RegexOptions.Compiled);

        /// <summary>
        /// Return the corresponding string to the Kind.
        /// </summary>
        /// <param name="kind"></param>
        /// <returns></returns>
        public static string GetDeviceTypeKindName(Guid kind)
        {
            // The returned names also serve as item path prefixes, as in "Camera[guid]"; any other
            // kind throws NotImplementedException.
            if (kind == VideoOS.Platform.Kind.Hardware)
            {
                return "Hardware";
            }
            else if (kind == VideoOS.Platform.Kind.Camera)
            {
                return "Camera";
            }
            else if (kind == VideoOS.Platform.Kind.Speaker)
            {
                return "Speaker";
            }
            else if (kind == VideoOS.Platform.Kind.Output)
            {
                return "Output";
            }
            else
            {
                throw new NotImplementedException();
            }
        }

        public static string GetHostFromAddress(string address, ref int port)
        {
            // When group 3 is non-empty, TryParse sets the port, giving 0 for digits too large for
            // an int; otherwise the caller's value stays. An address the pattern cannot match
            // returns an empty host.
            Match m = addressRegex.Match(address);
            if (!string.IsNullOrEmpty(m.Groups[3].Value))
                Int32.TryParse(m.Groups[3].Value, out port);
            return m.Groups[2].Value;
        }

        /// <summary>
        /// Identify if a certain hardware is an Telvonex device.
        /// If its an Telvonex hardware, then DeviceType is returned.
        /// </summary>
        public static bool IsTelvonexDevice(string modelName, out DeviceType deviceType, out bool isInterconnected)
        {
            // Defaults are set first, so an empty model name returns Generic, false and false.
            deviceType = DeviceType.Generic;
            isInterconnected = false;

            if (string.IsNullOrEmpty(modelName))
            {
                return false;
            }

            //Check if this is an interconnected hardware
            isInterconnected = modelName.ToLowerInvariant().Contains("ICPDriverXPCO".ToLowerInvariant());

            var matches = modelRegex.Match(modelName.ToLowerInvariant());

            if (matches.Success)
            {
                // A name followed by digits only, e.g. "telvonex 1234", is always a camera.
                if (matches.Groups[7].Success || matches.Groups[8].Success)
                {
                    deviceType = DeviceType.Camera;
                }
                else
                {
                    // Joins the letter groups; since at most one is filled this is the matched
                    // code. For example, "telvonex fa5" gives "fa", a camera, and "telvonex d2"
                    // gives "d", a radar. Unlisted codes stay Generic but the method still returns
                    // true.
                    var modelId = matches.Groups[2].Value + matches.Groups[4].Value + matches.Groups[6].Value;

                    switch (modelId)
                    {
                        case "f":
                        case "fa":
                        case "p":
                        case "q":
                        case "v":
                        case "m":
                            deviceType = DeviceType.Camera;
                            break;
                        case "c":
                            deviceType = DeviceType.Speaker;
                            break;
                        case "d":
                            deviceType = DeviceType.Radar;
                            break;
                        default:
                            deviceType = DeviceType.Generic;
                            break;
                    }
                }
            }

            return matches.Success;
        }
    }
}
