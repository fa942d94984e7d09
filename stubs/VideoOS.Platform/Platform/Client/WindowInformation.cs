// Stand-in for the VMS SDK (VideoOS.Platform), the host that is not served: which client window a
// control is made for.
namespace VideoOS.Platform.Client
{
    public class WindowInformation
    {
    }
}
