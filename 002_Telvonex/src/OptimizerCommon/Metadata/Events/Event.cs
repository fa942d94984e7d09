/*
 * Event root element in the WS-BaseNotification namespace, holding one notification message.
 */
namespace Telvonex.OptimizerCommon.Metadata.Events
{
    using System.Xml.Serialization;

    [XmlRoot("Event", Namespace = "http://docs.oasis-open.org/wsn/b-2")]
    public class Event
    {
        public NotificationMessage NotificationMessage { get; set; }
    }
}
