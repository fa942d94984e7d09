// Stand-in for the VMS SDK (VideoOS.*), the host that is not served: only the members the project calls (grown for the body-worn service, 006).
using System.Collections.Generic;
using System.Linq;
using VideoOS.Platform.StandIn;

namespace VideoOS.Platform.ConfigurationItems
{
    /// <summary>The management server's microphone groups.</summary>
    public class MicrophoneGroupFolder
    {
        internal MicrophoneGroupFolder()
        {
        }

        public List<MicrophoneGroup> MicrophoneGroups =>
            (VmsSite.Current?.ItemsOfType("MicrophoneGroup") ?? Enumerable.Empty<ConfigurationAPI.ConfigurationItem>())
                .Select(i => new MicrophoneGroup(null, i.Path)).ToList();

        public ServerTask AddDeviceGroup(string name, string description)
        {
            var site = VmsSite.Current ?? throw new NotAuthorizedMIPException("Not logged in");
            return new ServerTask(site.AddDeviceGroup("MicrophoneGroup", name, description));
        }
    }
}
