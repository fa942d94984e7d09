// Stand-in for the VMS SDK (VideoOS.*), the host that is not served: only the members the project calls (grown for the body-worn service, 006).
using System.Collections.Generic;
using System.Linq;
using VideoOS.Platform.StandIn;

namespace VideoOS.Platform.ConfigurationItems
{
    public class HardwareFolder
    {
        private readonly string path;

        internal HardwareFolder(string path)
        {
            this.path = path;
        }

        public List<Hardware> Hardwares =>
            (VmsSite.Current?.Children(path) ?? Enumerable.Empty<ConfigurationAPI.ConfigurationItem>())
                .Where(i => i.ItemType == "Hardware").Select(i => new Hardware(null, i.Path)).ToList();

        public ServerTask DeleteHardware(string hardwarePath)
        {
            var site = VmsSite.Current ?? throw new NotAuthorizedMIPException("Not logged in");
            if (site.Find(hardwarePath) == null)
            {
                return new ServerTask(hardwarePath, "No hardware " + hardwarePath);
            }

            site.Delete(hardwarePath);
            return new ServerTask(hardwarePath);
        }
    }
}
