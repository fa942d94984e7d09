// Stand-in for the VMS SDK (VideoOS.*), the host that is not served: only the members the project calls.
namespace VideoOS.Platform.ConfigurationItems
{
    public class Metadata : DeviceItem
    {
        public Metadata(FQID fqid)
            : base(fqid)
        {
        }

        internal Metadata(ConfigurationAPI.ConfigurationItem item)
            : base(item)
        {
        }
    }
}
