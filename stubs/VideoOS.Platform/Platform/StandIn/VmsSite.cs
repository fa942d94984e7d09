// Stand-in for the VMS SDK (VideoOS.*), the host that is not served: only the members the project calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Xml;
using VideoOS.ConfigurationAPI;
using VideoOS.Platform.DriverFramework;
using VideoOS.Platform.Login;
using VideoOS.Platform.SDK.RemoteRetrievalTasks;

namespace VideoOS.Platform.StandIn
{
    /// <summary>
    /// The in-memory VMS site behind the stand-in: one management server (the address the caller
    /// logs in to) with one recording server whose host name is this machine, its configuration
    /// tree, the plug-in stores and the user that logged in. Not an SDK type.
    /// </summary>
    internal class VmsSite
    {
        public const string UserVariable = "VMS_USER";
        public const string PasswordVariable = "VMS_PASSWORD";
        public const string ProductName = "VMS Corporate 2024 R1";
        public const string ProductVersion = "24.1.0.0";
        public const string RecordingTransferDriverId = "dcdfdbb4-bf4a-48d9-b6c9-4a7f20703236";
        /// <summary>The recording transfer driver's name (its DriverInfo's), under which the recording server knows it.</summary>
        public const string DriverName = "TELVONEX Optimizer Body Worn Extension";
        /// <summary>Its path names the driver's id, as the service looks for it in a hardware's driver path.</summary>
        public const string DriverPath = "HardwareDriver[" + RecordingTransferDriverId + "]";

        private static readonly object Sync = new object();
        private static VmsSite current;

        private readonly Dictionary<string, ConfigurationItem> items = new Dictionary<string, ConfigurationItem>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, XmlNode> options = new Dictionary<string, XmlNode>();
        private readonly Dictionary<string, Dictionary<Guid, Item>> pluginItems = new Dictionary<string, Dictionary<Guid, Item>>();
        private readonly Dictionary<string, string> passwords = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        private VmsSite(Uri uri, NetworkCredential credential)
        {
            // Both server ids get new GUIDs each time a site is built, so they change after Logout
            // or a login to another address, unlike a real site's servers, whose ids stay the
            // same.
            ManagementServerId = new ServerId("XPCO", uri.Host, uri.Port, Guid.NewGuid());
            RecordingServerId = new ServerId("XPCORS", Dns.GetHostName(), 7563, Guid.NewGuid());
            UserName = credential.UserName;
            UserIdentity = "S-1-5-21-" + (uint)credential.UserName.ToLowerInvariant().GetHashCode();
            Token = "TOKEN#" + Guid.NewGuid();
            BuildTree();
        }

        public static VmsSite Current
        {
            get { lock (Sync) { return current; } }
        }

        public ServerId ManagementServerId { get; }
        public ServerId RecordingServerId { get; }
        public string UserName { get; }
        public string UserIdentity { get; }
        public string Token { get; }
        public object Lock => Sync;

        public FQID ManagementServerFqid => new FQID(ManagementServerId, Guid.Empty, ManagementServerId.Id, FolderType.No, Kind.Server);

        /// <summary>Logs in: only the user and password named by VMS_USER / VMS_PASSWORD are accepted.</summary>
        public static VmsSite Login(Uri uri, NetworkCredential credential)
        {
            var user = System.Environment.GetEnvironmentVariable(UserVariable);
            var password = System.Environment.GetEnvironmentVariable(PasswordVariable);
            if (credential == null || string.IsNullOrEmpty(user) || password == null
                || !string.Equals(StripDomain(credential.UserName), user, StringComparison.OrdinalIgnoreCase)
                || credential.Password != password)
            {
                throw new InvalidCredentialsMIPException("Invalid credentials for " + uri);
            }

            lock (Sync)
            {
                if (current == null || !string.Equals(current.ManagementServerId.ServerHostname, uri.Host, StringComparison.OrdinalIgnoreCase)
                    || current.ManagementServerId.Serverport != uri.Port)
                {
                    // A login to another host or port, or one after Logout, builds a fresh site
                    // and drops all hardware, hardware passwords, roles, groups, options and
                    // plug-in items of the previous one; a real management server keeps its
                    // configuration whichever clients log in.
                    current = new VmsSite(uri, credential);
                }

                return current;
            }
        }

        public static void Logout()
        {
            lock (Sync)
            {
                current = null;
            }
        }

        private static string StripDomain(string userName)
        {
            var i = userName?.LastIndexOf('\\') ?? -1;
            return i >= 0 ? userName.Substring(i + 1) : userName;
        }

        public bool IsAddress(string host, int port)
        {
            return string.Equals(host, ManagementServerId.ServerHostname, StringComparison.OrdinalIgnoreCase)
                && (port == 0 || port == ManagementServerId.Serverport);
        }

        // ---------- configuration tree ----------

        private void BuildTree()
        {
            Add(Folder("/", null, "System", ManagementServerId.ServerHostname, P("Id", ManagementServerId.Id.ToString()), P("Name", ManagementServerId.ServerHostname), P("Version", ProductVersion)));
            Add(Folder("/RecordingServerFolder", "/", "RecordingServerFolder", "Recording servers"));
            Add(Folder("/RoleFolder", "/", "RoleFolder", "Roles", "AddRole"));
            var rs = "RecordingServer[" + RecordingServerId.Id + "]";
            Add(Folder(rs, "/RecordingServerFolder", "RecordingServer", RecordingServerId.ServerHostname,
                new[] { "AddHardware", "DeleteHardware" },
                P("Id", RecordingServerId.Id.ToString()), P("Name", RecordingServerId.ServerHostname),
                P("HostName", RecordingServerId.ServerHostname), P("PortNumber", RecordingServerId.Serverport.ToString())));
            Add(Folder(rs + "/HardwareFolder", rs, "HardwareFolder", "Hardware", new[] { "DeleteHardware" }));
            Add(Folder(rs + "/HardwareDriverFolder", rs, "HardwareDriverFolder", "Hardware drivers"));
            Add(Folder(rs + "/StorageFolder", rs, "StorageFolder", "Storages"));
            Add(Folder("Storage[" + Guid.NewGuid() + "]", rs + "/StorageFolder", "Storage", "Local default"));
            Add(Folder("HardwareDriver[1]", rs + "/HardwareDriverFolder", "HardwareDriver", "Universal 1 channel driver", P("Id", "1"), P("Name", "Universal 1 channel driver")));
            // A driver for one camera model, named after it; hardware added on a driver keeps the driver's model.
            Add(Folder("HardwareDriver[2]", rs + "/HardwareDriverFolder", "HardwareDriver", "TELVONEX P1", P("Id", "2"), P("Name", "TELVONEX P1")));
            // A plug-in driver's id is the GUID its definition names (the Recording Transfer Driver's here).
            Add(Folder(DriverPath, rs + "/HardwareDriverFolder", "HardwareDriver", DriverName, P("Id", RecordingTransferDriverId), P("Name", DriverName)));
            var admin = Folder("Role[" + Util.SecurityAccess.AdministratorRoleId + "]", "/RoleFolder", "Role", "Administrators",
                new[] { "ChangeOverallSecurityPermissions" },
                P("Id", Util.SecurityAccess.AdministratorRoleId.ToString()), P("Name", "Administrators"), P("Description", "Built-in administrators"), P("Users", UserIdentity));
            Add(admin);
        }

        private static Property P(string key, string value, string valueType = "String") =>
            new Property { Key = key, DisplayName = key, Value = value, ValueType = valueType };

        private static ConfigurationItem Folder(string path, string parent, string type, string name, params Property[] properties) =>
            Folder(path, parent, type, name, new string[0], properties);

        private static ConfigurationItem Folder(string path, string parent, string type, string name, string[] methods, params Property[] properties) =>
            new ConfigurationItem { Path = path, ParentPath = parent, ItemType = type, DisplayName = name, Properties = properties, MethodIds = methods };

        private static ConfigurationItem Folder(string path, string parent, string type, string name, string method) =>
            Folder(path, parent, type, name, new[] { method });

        private void Add(ConfigurationItem item)
        {
            items[item.Path] = item;
        }

        public ConfigurationItem Find(string path)
        {
            lock (Sync)
            {
                if (path != null && items.TryGetValue(path, out var item))
                {
                    return item;
                }
            }

            return null;
        }

        public IEnumerable<ConfigurationItem> Children(string path)
        {
            lock (Sync)
            {
                return items.Values.Where(i => string.Equals(i.ParentPath, path, StringComparison.OrdinalIgnoreCase)).ToList();
            }
        }

        public IEnumerable<ConfigurationItem> ItemsOfType(string itemType)
        {
            lock (Sync)
            {
                return items.Values.Where(i => i.ItemType == itemType).ToList();
            }
        }

        public void Store(ConfigurationItem stored, ConfigurationItem changed)
        {
            lock (Sync)
            {
                foreach (var property in changed.Properties ?? new Property[0])
                {
                    var target = stored.Properties.FirstOrDefault(p => p.Key == property.Key);
                    if (target != null && target.IsSettable)
                    {
                        target.Value = property.Value;
                    }
                }

                if (stored.EnableProperty != null && changed.EnableProperty != null)
                {
                    stored.EnableProperty.Enabled = changed.EnableProperty.Enabled;
                }
            }
        }

        public string AddHardware(string recordingServerPath, string address, string driverPath, string userName, string password, string customData)
        {
            lock (Sync)
            {
                var driver = Find(driverPath) ?? ItemsOfType("HardwareDriver").FirstOrDefault(d => d.Properties.Any(p => p.Key == "Id" && p.Value == driverPath));
                if (driver == null)
                {
                    throw new ArgumentException("Unknown hardware driver " + driverPath);
                }

                // The recording server keeps a hardware address as a URL.
                if (!Uri.IsWellFormedUriString(address, UriKind.Absolute))
                {
                    address = new Uri("http://" + address + "/").ToString();
                }

                var id = Guid.NewGuid().ToString();
                var hardware = "Hardware[" + id + "]";
                Add(Folder(hardware, recordingServerPath + "/HardwareFolder", "Hardware", address,
                    new[] { "ReadPasswordHardware", "ChangePasswordHardware" },
                    P("Id", id), P("Name", address), P("Address", address), P("UserName", userName),
                    P("HardwareDriverPath", driver.Path), P("Model", driver.DisplayName), P("CustomData", customData ?? string.Empty)));
                passwords[hardware] = password;
                Add(Folder(hardware + "/CameraFolder", hardware, "CameraFolder", "Cameras"));
                Add(Folder(hardware + "/MetadataFolder", hardware, "MetadataFolder", "Metadata"));
                Add(Folder(hardware + "/SpeakerFolder", hardware, "SpeakerFolder", "Speakers"));
                var settings = Folder("HardwareDriverSettings[" + id + "]", hardware, "HardwareDriverSettingsFolder", "Settings");
                Add(settings);
                settings.Children = new[]
                {
                    Folder("HardwareDriverSettings[" + id + "]/Settings", settings.Path, "HardwareDriverSettings", "Settings",
                        P("hardware/ProductID/" + id, driver.DisplayName), P("hardware/HTTPSEnabled/" + id, "No"),
                        P("hardware/HTTPSPort/" + id, "443"), P("hardware/AuthenticationType/" + id, "Basic"),
                        P("hardware/HTTPSValidateCertificate/" + id, "No"), P("hardware/HTTPSValidateHostname/" + id, "No"))
                };
                Add(Folder(hardware + "/MicrophoneFolder", hardware, "MicrophoneFolder", "Microphones"));
                // A plug-in driver's hardware has the devices the driver offers; other drivers a camera, metadata and a speaker.
                var devices = RetrievalTaskManager.FindDriver(driver.Properties.FirstOrDefault(p => p.Key == "Id")?.Value) is DriverDefinition plugin
                    ? DevicesOf(plugin, address, userName, password)
                    : new[] { "Camera", "Metadata", "Speaker" }.Select(kind => new KeyValuePair<string, string>(kind, null)).ToList();
                foreach (var kindAndDeviceId in devices)
                {
                    var kind = kindAndDeviceId.Key;
                    var deviceId = Guid.NewGuid().ToString();
                    var device = Folder(kind + "[" + deviceId + "]", hardware + "/" + kind + "Folder", kind, address + " - " + kind + " 1",
                        P("Id", deviceId), P("Name", address + " - " + kind + " 1"), P("Channel", "0"));
                    device.EnableProperty = new EnableProperty { Enabled = true, DisplayName = "Enabled" };
                    Add(device);
                    var driverSettings = Folder("DeviceDriverSettings[" + deviceId + "]", device.Path, "DeviceDriverSettingsFolder", "Settings");
                    driverSettings.Children = new[]
                    {
                        Folder(driverSettings.Path + "/Settings", driverSettings.Path, "DeviceDriverSettings", "Settings",
                            P("device/DeviceID", !string.IsNullOrEmpty(customData) ? customData : kindAndDeviceId.Value ?? deviceId))
                    };
                    Add(driverSettings);
                    if (kind == "Camera")
                    {
                        Add(Folder("ClientSettings[" + deviceId + "]", device.Path, "ClientSettings", "Client", P("Related", string.Empty)));
                        var motion = Folder("MotionDetection[" + deviceId + "]", device.Path, "MotionDetection", "Motion");
                        motion.EnableProperty = new EnableProperty { Enabled = true, DisplayName = "Enabled" };
                        Add(motion);
                    }
                }

                return hardware;
            }
        }

        /// <summary>The kind and driver device id of each device the driver's container offers for the hardware.</summary>
        private static List<KeyValuePair<string, string>> DevicesOf(DriverDefinition driver, string address, string userName, string password)
        {
            using (var container = DriverHost.Connect(driver, address, userName, password))
            {
                return container.ConfigurationManager.GetDevices()
                    .Select(d => new KeyValuePair<string, string>(d.DeviceType.ToString(), d.DeviceId.ToString())).ToList();
            }
        }

        public void Delete(string path)
        {
            lock (Sync)
            {
                foreach (var child in Children(path).ToList())
                {
                    Delete(child.Path);
                }

                foreach (var related in items.Values.Where(i => i.ParentPath != null && i.ParentPath.Equals(path, StringComparison.OrdinalIgnoreCase)).ToList())
                {
                    Delete(related.Path);
                }

                items.Remove(path);
                passwords.Remove(path);
            }
        }

        public string GetHardwarePassword(string hardwarePath)
        {
            lock (Sync)
            {
                return passwords.TryGetValue(hardwarePath, out var password) ? password : null;
            }
        }

        public void SetHardwarePassword(string hardwarePath, string password)
        {
            lock (Sync)
            {
                passwords[hardwarePath] = password;
            }
        }

        /// <summary>Adds a camera, microphone or metadata group ("CameraGroup" ...) with no members.</summary>
        public string AddDeviceGroup(string itemType, string name, string description)
        {
            lock (Sync)
            {
                var id = Guid.NewGuid().ToString();
                var path = itemType + "[" + id + "]";
                Add(Folder(path, "/" + itemType + "Folder", itemType, name, P("Id", id), P("Name", name), P("Description", description ?? string.Empty), P("Members", string.Empty)));
                return path;
            }
        }

        public string AddRole(string name, string description)
        {
            var path = "Role[" + Guid.NewGuid() + "]";
            var id = new Proxy.ConfigApi.ConfigurationItemPath(path).Id;
            Add(Folder(path, "/RoleFolder", "Role", name, new[] { "ChangeOverallSecurityPermissions" },
                P("Id", id), P("Name", name), P("Description", description ?? string.Empty), P("Users", string.Empty)));
            return path;
        }

        // ---------- role permissions on plug-in items ----------

        private readonly Dictionary<string, bool> permittedActions = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);

        public void SetPermittedAction(string roleId, Guid itemId, string actionId, bool permitted)
        {
            lock (Sync)
            {
                permittedActions[roleId + "|" + itemId + "|" + actionId] = permitted;
            }
        }

        /// <summary>True when a role that lists the user has the action permitted on the item.</summary>
        public bool IsPermitted(string userIdentity, Guid itemId, string actionId)
        {
            lock (Sync)
            {
                // A role grants an action only where SetPermittedAction stored true for that role,
                // item and action, so the built-in Administrators role has no action here until
                // one is set, whereas in the VMS administrators hold every permission.
                return ItemsOfType("Role")
                    .Where(r => (r.Properties.FirstOrDefault(p => p.Key == "Users")?.Value ?? string.Empty).Split(';').Contains(userIdentity))
                    .Select(r => r.Properties.First(p => p.Key == "Id").Value)
                    .Any(roleId => permittedActions.TryGetValue(roleId + "|" + itemId + "|" + actionId, out var permitted) && permitted);
            }
        }

        // ---------- items by FQID / kind ----------

        public List<Item> GetItemsByKind(Guid kind)
        {
            if (kind == Kind.Server)
            {
                var server = new Item(ManagementServerFqid, ManagementServerId.ServerHostname);
                server.Properties["ProductName"] = ProductName;
                server.Properties["ProductVersion"] = ProductVersion;
                var recordingServer = new Item(new FQID(RecordingServerId, ManagementServerId.Id, RecordingServerId.Id, FolderType.No, Kind.Server), RecordingServerId.ServerHostname);
                return new List<Item> { server, recordingServer };
            }

            // Only cameras, metadata, speakers and hardware are listed; any other kind,
            // microphones included, gives an empty list here, where the SDK lists the site's items
            // of that kind.
            var type = kind == Kind.Camera ? "Camera" : kind == Kind.Metadata ? "Metadata" : kind == Kind.Speaker ? "Speaker" : kind == Kind.Hardware ? "Hardware" : null;
            if (type == null)
            {
                return new List<Item>();
            }

            return ItemsOfType(type).Select(i => new Item(FqidOf(i, kind), i.DisplayName)).ToList();
        }

        private FQID FqidOf(ConfigurationItem item, Guid kind)
        {
            var id = new Guid(new Proxy.ConfigApi.ConfigurationItemPath(item.Path).Id);
            var parent = item.ParentPath == null ? Guid.Empty : ParentGuid(item.ParentPath);
            return new FQID(RecordingServerId, parent, id, FolderType.No, kind);
        }

        private static Guid ParentGuid(string parentPath)
        {
            var split = parentPath.Split('[', ']');
            return split.Length > 1 && Guid.TryParse(split[1], out var g) ? g : Guid.Empty;
        }

        public Item GetItem(FQID fqid)
        {
            if (fqid == null)
            {
                return null;
            }

            return GetItemsByKind(fqid.Kind).FirstOrDefault(i => i.FQID.ObjectId == fqid.ObjectId);
        }

        /// <summary>Path of the configuration item for a device FQID, e.g. "Camera[id]".</summary>
        public ConfigurationItem FindDevice(FQID fqid)
        {
            lock (Sync)
            {
                return items.Values.FirstOrDefault(i => i.Path.EndsWith("[" + fqid.ObjectId + "]", StringComparison.OrdinalIgnoreCase)
                    && !i.Path.Contains("/") && i.ItemType != "ClientSettings" && i.ItemType != "MotionDetection" && i.ItemType != "DeviceDriverSettingsFolder");
            }
        }

        // ---------- plug-in stores ----------

        public XmlNode GetOptions(Guid id, bool userPrivate)
        {
            lock (Sync)
            {
                return options.TryGetValue(OptionsKey(id, userPrivate), out var node) ? node.CloneNode(true) : null;
            }
        }

        public void SaveOptions(Guid id, bool userPrivate, XmlNode node)
        {
            lock (Sync)
            {
                var doc = new XmlDocument();
                options[OptionsKey(id, userPrivate)] = doc.ImportNode(node, true);
            }
        }

        private string OptionsKey(Guid id, bool userPrivate) => id + (userPrivate ? "/" + UserIdentity : string.Empty);

        public Item GetPluginItem(Guid pluginId, Guid kind, Guid itemId)
        {
            lock (Sync)
            {
                return pluginItems.TryGetValue(pluginId + "/" + kind, out var list) && list.TryGetValue(itemId, out var item) ? Copy(item) : null;
            }
        }

        public List<Item> GetPluginItems(Guid pluginId, Guid kind)
        {
            lock (Sync)
            {
                return pluginItems.TryGetValue(pluginId + "/" + kind, out var list) ? list.Values.Select(Copy).ToList() : new List<Item>();
            }
        }

        /// <summary>An item of the kind that any plug-in stored, or null.</summary>
        public Item FindPluginItem(Guid kind, Guid itemId)
        {
            lock (Sync)
            {
                var item = pluginItems.Where(p => p.Key.EndsWith("/" + kind)).Select(p => p.Value.TryGetValue(itemId, out var i) ? i : null).FirstOrDefault(i => i != null);
                return item == null ? null : Copy(item);
            }
        }

        public void SavePluginItem(Guid pluginId, Item item)
        {
            lock (Sync)
            {
                var key = pluginId + "/" + item.FQID.Kind;
                if (!pluginItems.TryGetValue(key, out var list))
                {
                    pluginItems[key] = list = new Dictionary<Guid, Item>();
                }

                list[item.FQID.ObjectId] = Copy(item);
            }
        }

        public void DeletePluginItem(Guid pluginId, Item item)
        {
            lock (Sync)
            {
                if (pluginItems.TryGetValue(pluginId + "/" + item.FQID.Kind, out var list))
                {
                    list.Remove(item.FQID.ObjectId);
                }
            }
        }

        private static Item Copy(Item item)
        {
            var copy = new Item(item.FQID, item.Name);
            foreach (var pair in item.Properties)
            {
                copy.Properties[pair.Key] = pair.Value;
            }

            return copy;
        }

        public LoginSettings CreateLoginSettings(Uri uri, NetworkCredential credential)
        {
            return new LoginSettings(uri, credential, ManagementServerId, UserIdentity, Token);
        }
    }
}
