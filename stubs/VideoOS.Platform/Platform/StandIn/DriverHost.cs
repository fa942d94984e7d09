// Stand-in for the VMS SDK (VideoOS.*), the host that is not served: the recording server's side of driver commands.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using VideoOS.Platform.DriverFramework;
using VideoOS.Platform.Messaging;
using VideoOS.Platform.SDK.RemoteRetrievalTasks;

namespace VideoOS.Platform.StandIn
{
    /// <summary>
    /// The recording server's drivers: a "Control.DriverCommand" message sent to a device runs the
    /// command on the driver of the device's hardware (loaded and connected on first use, as remote
    /// retrieval loads it) for the driver's device of that kind, and the driver's answer goes back
    /// to the receivers of "Control.DriverResponse". Not an SDK type.
    /// </summary>
    internal static class DriverHost
    {
        private static readonly Dictionary<string, Container> Containers = new Dictionary<string, Container>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The connected driver of the hardware with this address, or null.</summary>
        public static Container Find(string address)
        {
            lock (Containers)
            {
                return Containers.TryGetValue(address, out var container) ? container : null;
            }
        }

        private static string Value(ConfigurationAPI.ConfigurationItem item, string key) => item.Properties.First(p => p.Key == key).Value;

        public static void Execute(Message message, FQID destination)
        {
            var command = (DriverCommandData)message.Data;
            var vms = VmsSite.Current;
            var device = destination == null ? null : vms?.FindDevice(destination);
            var hardwarePath = device?.ParentPath?.Substring(0, device.ParentPath.IndexOf('/'));
            var hardware = hardwarePath == null ? null : vms.Find(hardwarePath);
            var driverItem = hardware == null ? null : vms.Find(Value(hardware, "HardwareDriverPath"));
            var driver = driverItem == null ? null : RetrievalTaskManager.FindDriver(Value(driverItem, "Id"));
            if (driver == null)
            {
                // Not a device whose driver this recording server has.
                return;
            }

            var response = new DriverResponseData { SyncObject = command.SyncObject, Response = command.Command };
            try
            {
                var container = ConnectOnce(driver, Value(hardware, "Address"), Value(hardware, "UserName"), vms.GetHardwarePassword(hardwarePath));
                var driverDevice = container.ConfigurationManager.GetDevices().First(d => d.DeviceType.ToString() == device.ItemType);
                response.Response = container.CommandManager.Execute(command.Command, driverDevice.DeviceId.ToString(), command.Parameter);
                response.Success = true;
            }
            catch (Exception ex)
            {
                response.ErrorText = ex.Message;
            }

            EnvironmentManager.Instance.PostMessage(new Message(MessageId.Control.DriverResponse, response), null, destination);
        }

        /// <summary>The driver connected to the hardware at the address (a bare host is http://host/), as the recording server connects it.</summary>
        public static Container Connect(DriverDefinition driver, string address, string userName, string password)
        {
            var securePassword = new SecureString();
            foreach (var c in password ?? string.Empty)
            {
                securePassword.AppendChar(c);
            }

            var uri = Uri.TryCreate(address, UriKind.Absolute, out var parsed) ? parsed : new Uri("http://" + address + "/");
            return driver.Connect(uri, userName, securePassword, new List<HardwareSetting>());
        }

        /// <summary>The connection made on the hardware's first command, kept for the next ones.</summary>
        private static Container ConnectOnce(DriverDefinition driver, string address, string userName, string password)
        {
            lock (Containers)
            {
                if (!Containers.TryGetValue(address, out var container))
                {
                    container = Connect(driver, address, userName, password);
                    Containers[address] = container;
                }

                return container;
            }
        }
    }
}
