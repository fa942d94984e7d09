// Stand-in for the VMS SDK (VideoOS.*), the host that is not served: only the members the project calls.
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
            Path = item.Path;
            Name = item.DisplayName;
            ParentPath = item.ParentPath;
        }

        public string Path { get; }
        public string Name { get; }
        public string ParentPath { get; }
    }
}
