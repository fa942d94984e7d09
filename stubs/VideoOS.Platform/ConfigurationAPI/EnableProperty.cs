// Stand-in for the VMS SDK (VideoOS.*), the host that is not served: only the members the project calls.
namespace VideoOS.ConfigurationAPI
{
    public class EnableProperty
    {
        public bool Enabled { get; set; }
        public string DisplayName { get; set; }
    }
}
