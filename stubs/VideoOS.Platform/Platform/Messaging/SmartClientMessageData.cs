// Stand-in for the VMS SDK (VideoOS.Platform), the host that is not served: the payload of a
// notification the client shows in its message area.
namespace VideoOS.Platform.Messaging
{
    public class SmartClientMessageData
    {
        public object MessageId { get; set; }

        public SmartClientMessageDataType MessageType { get; set; }

        public SmartClientMessageDataPriority Priority { get; set; }

        public string Message { get; set; }

        public string ButtonText { get; set; }

        public double TaskProgress { get; set; }

        public bool IsClosable { get; set; }
    }
}
