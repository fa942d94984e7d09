// Stand-in for the VMS SDK (VideoOS.*), the host that is not served: only the members the project calls.
namespace VideoOS.Platform.Messaging
{
    public class Message
    {
        public Message(string messageId)
        {
            MessageId = messageId;
        }

        public Message(string messageId, object data)
        {
            MessageId = messageId;
            Data = data;
        }

        public string MessageId { get; }
        public object Data { get; set; }
        public string Reason { get; set; }
    }
}
