// Stand-in for the VMS SDK (VideoOS.Platform), the host that is not served: kinds of client notification.
namespace VideoOS.Platform.Messaging
{
    public enum SmartClientMessageDataType
    {
        Message,
    }
}
