/*
 * Root element of an ONVIF metadata stream, each section optional: video analytics, an event, PTZ
 * status and a vendor extension. The alias pins Extension to the type in the Extensions namespace.
 */
namespace Telvonex.OptimizerCommon.Metadata
{
    using Telvonex.OptimizerCommon.Metadata.Analytics;
    using Telvonex.OptimizerCommon.Metadata.Events;
    using Telvonex.OptimizerCommon.Metadata.Ptz;
    using System.Xml.Serialization;
    using Telvonex.OptimizerCommon.Metadata.Extensions;
    using Extension = Telvonex.OptimizerCommon.Metadata.Extensions.Extension;

    [XmlRoot("MetadataStream", Namespace = "http://www.onvif.org/ver10/schema")]
    public class MetadataStream
    {
        public VideoAnalytics VideoAnalytics { get; set; }

        public Event Event { get; set; }

        public PTZStream PTZ { get; set; }

        public  Extension Extension { get; set; }
    }
}
