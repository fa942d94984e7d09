// Stand-in for the VMS SDK (VideoOS.*), the host that is not served: only the members the project calls (grown for the body-worn service, 006).
using System.Collections.Generic;
using System.Linq;
using VideoOS.Platform.StandIn;

namespace VideoOS.Platform.ConfigurationItems
{
    public class HardwareDriverFolder
    {
        private readonly string path;

        internal HardwareDriverFolder(string path)
        {
            this.path = path;
        }

        public List<HardwareDriver> HardwareDrivers =>
            (VmsSite.Current?.Children(path) ?? Enumerable.Empty<ConfigurationAPI.ConfigurationItem>())
                .Where(i => i.ItemType == "HardwareDriver").Select(i => new HardwareDriver(i.Path)).ToList();
    }
}
