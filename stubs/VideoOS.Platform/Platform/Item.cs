// Stand-in for the VMS SDK (VideoOS.Platform), the host that is not served: only the members the project calls.
namespace VideoOS.Platform
{
    public class Item
    {
    }
}
