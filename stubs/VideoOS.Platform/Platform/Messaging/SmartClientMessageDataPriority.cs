// Stand-in for the VMS SDK (VideoOS.Platform), the host that is not served: priorities of client notifications.
namespace VideoOS.Platform.Messaging
{
    public enum SmartClientMessageDataPriority
    {
        Normal,
    }
}
