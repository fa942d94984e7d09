// Stand-in for the VMS SDK (VideoOS.*), the host that is not served: only the members the project calls.
namespace VideoOS.ConfigurationAPI
{
    public class ValueTypeInfo
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
