// Stand-in for the VMS SDK (VideoOS.*), the host that is not served: only the members the project calls.
using System.Linq;
using VideoOS.ConfigurationAPI;

namespace VideoOS.Platform.ConfigurationItems
{
    public class RecordingServer
    {
        internal RecordingServer(ConfigurationItem item)
        {
            string Value(string key) => item.Properties.FirstOrDefault(p => p.Key == key)?.Value;
            Id = Value("Id");
            DisplayName = item.DisplayName;
            HostName = Value("HostName");
            Enabled = item.EnableProperty?.Enabled ?? true;
            Path = item.Path;
        }

        public HardwareFolder HardwareFolder => new HardwareFolder(Path + "/HardwareFolder");
        public HardwareDriverFolder HardwareDriverFolder => new HardwareDriverFolder(Path + "/HardwareDriverFolder");

        /// <summary>Adds hardware driven by the driver; the task's Path is the new hardware's path.</summary>
        public ServerTask AddHardware(string address, string hardwareDriverPath, string userName, string password)
        {
            var site = StandIn.VmsSite.Current ?? throw new NotAuthorizedMIPException("Not logged in");
            return new ServerTask(site.AddHardware(Path, address, hardwareDriverPath, userName, password, null));
        }

        public string Id { get; }
        public string DisplayName { get; }
        public string HostName { get; }
        public bool Enabled { get; }
        public string Path { get; }
    }
}
