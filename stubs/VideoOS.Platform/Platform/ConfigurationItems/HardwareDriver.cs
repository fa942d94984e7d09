// Stand-in for the VMS SDK (VideoOS.*), the host that is not served: only the members the project calls (grown for the body-worn service, 006).
namespace VideoOS.Platform.ConfigurationItems
{
    public class HardwareDriver : ConfigurationItemObject
    {
        internal HardwareDriver(string path)
            : base(path)
        {
        }
    }
}
