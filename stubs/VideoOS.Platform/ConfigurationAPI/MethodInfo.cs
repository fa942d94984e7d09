// Stand-in for the VMS SDK (VideoOS.*), the host that is not served: only the members the project calls.
namespace VideoOS.ConfigurationAPI
{
    public class MethodInfo
    {
        public string MethodId { get; set; }
        public string DisplayName { get; set; }
    }
}
