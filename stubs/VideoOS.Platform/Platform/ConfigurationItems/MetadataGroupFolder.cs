// Stand-in for the VMS SDK (VideoOS.*), the host that is not served: only the members the project calls (grown for the body-worn service, 006).
using System.Collections.Generic;
using System.Linq;
using VideoOS.Platform.StandIn;

namespace VideoOS.Platform.ConfigurationItems
{
    /// <summary>The management server's metadata groups.</summary>
    public class MetadataGroupFolder
    {
        internal MetadataGroupFolder()
        {
        }

        public List<MetadataGroup> MetadataGroups =>
            (VmsSite.Current?.ItemsOfType("MetadataGroup") ?? Enumerable.Empty<ConfigurationAPI.ConfigurationItem>())
                .Select(i => new MetadataGroup(null, i.Path)).ToList();

        public ServerTask AddDeviceGroup(string name, string description)
        {
            var site = VmsSite.Current ?? throw new NotAuthorizedMIPException("Not logged in");
            return new ServerTask(site.AddDeviceGroup("MetadataGroup", name, description));
        }
    }
}
