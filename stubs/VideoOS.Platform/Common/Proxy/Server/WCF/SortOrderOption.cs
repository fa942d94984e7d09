// Stand-in for the VMS SDK (VideoOS.*), the host that is not served: only the members the project calls (grown for the body-worn service, 006).
namespace VideoOS.Common.Proxy.Server.WCF
{
    public enum SortOrderOption
    {
        Ascending,
        Descending
    }
}
