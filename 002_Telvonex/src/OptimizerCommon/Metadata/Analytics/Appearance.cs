/*
 * Holds what is known about one tracked object's look, each part optional, for XML serialization
 * as child elements.
 */
namespace Telvonex.OptimizerCommon.Metadata.Analytics
{
    using Telvonex.OptimizerCommon.Metadata.Analytics.RadarExtensions;
    using System.Xml.Serialization;

    public class Appearance
    {
        public Shape Shape { get; set; }

        public ColorDescriptor Color { get; set; }

        public Class Class { get; set; }

        public VehicleInfo VehicleInfo { get; set; }

        [XmlElement(Namespace = "http://www.onvif.org/ver20/analytics/humanbody")]
        public HumanBody HumanBody { get; set; }

        /// <summary>
        /// Bound to the element named Extension rather than the property name.
        /// </summary>
        [XmlElement("Extension")]
        public AppearanceExtension AppearanceExtension { get; set; }
    }
}
