/*
 * Maps the root ONVIF MetadataStream element. Each XmlElement list collects every repeated child
 * of that name in document order, so one packet can carry several analytics, event, PTZ and
 * extension blocks.
 */
using Telvonex.OptimizerCommon.Metadata.Analytics;
using Telvonex.OptimizerCommon.Metadata.Events;
using Telvonex.OptimizerCommon.Metadata.Extensions;
using Telvonex.OptimizerCommon.Metadata.Ptz;

using System.Collections.Generic;
using System.Xml.Serialization;

namespace Telvonex.OptimizerCommon.Metadata
{
    [XmlRoot("MetadataStream", Namespace = OnvifNamespaces.Tt)]
    public class MetadataStream
    {
        /// <summary>
        /// The lists start empty rather than null, so code looping over them after deserialising
        /// needs no null checks when an element is absent.
        /// </summary>
        [XmlElement(ElementName = "VideoAnalytics", Namespace = OnvifNamespaces.Tt)]
        public List<VideoAnalytics> VideoAnalytics { get; set; } = new List<VideoAnalytics>();

        [XmlElement(ElementName = "Event", Namespace = OnvifNamespaces.Tt)]
        public List<Event> Events { get; set; } = new List<Event>();

        [XmlElement(ElementName = "PTZ", Namespace = OnvifNamespaces.Tt)]
        public List<PTZStream> PTZStreams { get; set; } = new List<PTZStream>();

        [XmlElement(ElementName = "Extension", Namespace = OnvifNamespaces.Tt)]
        public List<Extension> Extensions { get; set; } = new List<Extension>();
    }
}
