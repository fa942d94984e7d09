// Stand-in for the VMS SDK (VideoOS.*), the host that is not served: only the members the project calls (grown for the body-worn service, 006).
namespace VideoOS.Platform.ConfigurationItems
{
    /// <summary>A device group of the management server. Not an SDK type.</summary>
    public abstract class DeviceGroup : ConfigurationItemObject
    {
        protected DeviceGroup(string path)
            : base(path)
        {
        }
    }
}
