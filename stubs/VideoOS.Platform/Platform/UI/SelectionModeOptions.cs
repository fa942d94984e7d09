// Stand-in for the VMS SDK (VideoOS.Platform), the host that is not served: how the WPF item picker selects.
namespace VideoOS.Platform.UI
{
    public enum SelectionModeOptions
    {
        SingleSelect,
        MultiSelect,
        AutoAccept,
    }
}
