/*
 * A notification whose message body stays as raw XML, paired with its topic text.
 */
namespace Telvonex.OptimizerCommon.Metadata.Events
{
    using System.Xml.Linq;
    using System.Xml.Serialization;

    [XmlRoot("NotificationMessage", Namespace = "http://docs.oasis-open.org/wsn/b-2")]
    public class NotificationMessage
    {
        public XElement Message { get; set; }

        public string Topic { get; set; }
    }
}
