// Stand-in for the VMS SDK (VideoOS.*), the host that is not served: only the members the project calls.
using System.Collections.Generic;
using System.Linq;
using VideoOS.Platform.StandIn;

namespace VideoOS.Platform.ConfigurationItems
{
    public class RecordingServerFolder
    {
        internal RecordingServerFolder(VmsSite site)
        {
            RecordingServers = site.Children("/RecordingServerFolder")
                .Where(i => i.ItemType == "RecordingServer")
                .Select(i => new RecordingServer(i))
                .ToList();
        }

        public List<RecordingServer> RecordingServers { get; }
    }
}
