/*
 * Holds an angle and a range, serialized as the XML attributes "angle" and "range".
 */
using System.Xml.Serialization;

namespace Telvonex.OptimizerCommon.Metadata.Analytics.RadarExtensions
{
    public class PolarCoordinate
    {
        [XmlAttribute(AttributeName = "angle")]
        public double Angle { get; set; }

        [XmlAttribute(AttributeName = "range")]
        public double Range { get; set; }
    }
}
