// Stand-in for the VMS SDK (VideoOS.*), the host that is not served: only the members the project calls.
namespace VideoOS.Platform.ConfigurationItems
{
    public class Camera : DeviceItem
    {
        public Camera(FQID fqid)
            : base(fqid)
        {
        }

        internal Camera(ConfigurationAPI.ConfigurationItem item)
            : base(item)
        {
        }
    }
}
