/*
 * Wraps one double, serialized as the XML attribute "m".
 */
using System.Xml.Serialization;

namespace Telvonex.OptimizerCommon.Metadata.Analytics.RadarExtensions
{
    public class Size
    {
        [XmlAttribute(AttributeName = "m")]
        public double Value { get; set; }
    }
}
