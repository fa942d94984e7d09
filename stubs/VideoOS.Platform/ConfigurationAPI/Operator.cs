// Stand-in for the VMS SDK (VideoOS.*), the host that is not served: how a property filter compares.
namespace VideoOS.ConfigurationAPI
{
    public enum Operator
    {
        Equals,
        NotEquals,
    }
}
