// Stand-in for the VMS SDK (VideoOS.Platform), the host that is not served: the client's theme kinds.
namespace VideoOS.Platform.Client
{
    public enum ThemeType
    {
        Dark,
        Light,
    }
}
