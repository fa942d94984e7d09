/*
 * XML mapping for an ONVIF event element. Its notification messages come from the WS-Notification
 * namespace, and MetadataXmlReader reads this root to recognise event elements.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml;
using System.Xml.Serialization;

namespace Telvonex.OptimizerCommon.Metadata.Events
{
    [Localizable(false)]
    [XmlRoot(nameof(Event), Namespace = "http://www.onvif.org/ver10/schema")]
    public class Event
    {
        [XmlElement(ElementName = "NotificationMessage", Namespace = "http://docs.oasis-open.org/wsn/b-2")]
        public List<NotificationMessage> NotificationMessages { get; set; }
    }
}
