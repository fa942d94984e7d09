// Stand-in for the VMS SDK (VideoOS.*), the host that is not served: only the members the project calls.
using System.Linq;
using VideoOS.ConfigurationAPI;
using VideoOS.Platform.StandIn;

namespace VideoOS.Platform.ConfigurationItems
{
    /// <summary>A device of the site (camera, speaker, metadata) read from the configuration.</summary>
    public abstract class DeviceItem : IConfigurationItem, IConfigurationChildItem
    {
        protected DeviceItem(FQID fqid)
        {
            var site = VmsSite.Current ?? throw new NotAuthorizedMIPException("Not logged in");
            var item = site.FindDevice(fqid) ?? throw new PathNotFoundMIPException("No device " + fqid);
            this.item = item;
            Path = item.Path;
            Name = item.DisplayName;
            ParentPath = item.ParentPath;
        }

        internal DeviceItem(ConfigurationItem item)
        {
            this.item = item;
            Path = item.Path;
            Name = item.DisplayName;
            ParentPath = item.ParentPath;
            Enabled = item.EnableProperty?.Enabled ?? true;
        }

        private readonly ConfigurationItem item;

        public string Path { get; }
        public string Name { get; set; }
        public string DisplayName => Name;
        public string ParentPath { get; }
        public string Id => item.Properties.FirstOrDefault(p => p.Key == "Id")?.Value;
        public bool Enabled { get; set; } = true;
        public bool RecordingEnabled { get; set; } = true;
        public bool EdgeStorageEnabled { get; set; }

        /// <summary>Writes name and enabled state back to the site's configuration.</summary>
        public void Save()
        {
            item.DisplayName = Name;
            if (item.EnableProperty != null)
            {
                item.EnableProperty.Enabled = Enabled;
            }
        }
    }
}
