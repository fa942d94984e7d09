/*
 * Holds a speed and an angle, written to XML as the attributes "m-s" and "angle".
 */
using System.Xml.Serialization;

namespace Telvonex.OptimizerCommon.Metadata.Analytics.RadarExtensions
{
    public class Velocity
    {
        [XmlAttribute(AttributeName = "m-s")]
        public double Speed { get; set; }

        [XmlAttribute(AttributeName = "angle")]
        public double Angle { get; set; }
    }
}
