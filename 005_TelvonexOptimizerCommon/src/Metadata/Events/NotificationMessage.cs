/*
 * XML mapping for one notification: the message and its topic.
 */
using System;
using System.Xml.Serialization;

namespace Telvonex.OptimizerCommon.Metadata.Events
{
    [XmlRoot(nameof(NotificationMessage), Namespace = "http://docs.oasis-open.org/wsn/b-2")]
    public class NotificationMessage
    {
        public Message Message { get; set; }

        public String Topic { get; set; }
    }
}
