/*
 * XML mapping for a notification's Message element, holding the ONVIF simple event.
 */
using System.Xml;
using System.Xml.Serialization;

namespace Telvonex.OptimizerCommon.Metadata.Events
{
    [XmlRoot("Message", Namespace = "http://docs.oasis-open.org/wsn/b-2")]
    public class Message
    {
        [XmlElement(ElementName = "Message", Namespace = "http://www.onvif.org/ver10/schema")]
        public SimpleEvent SimpleEvent { get; set; }
    }
}
