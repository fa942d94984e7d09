/*
 * A geographic position read from lowercase lon, lat and elevation attributes; an absent attribute
 * leaves its value at zero.
 */
namespace Telvonex.OptimizerCommon.Metadata.Analytics
{
    using System.Xml.Serialization;

    public class GeoLocation
    {
        [XmlAttribute(AttributeName = "lon")]
        public double Longitude { get; set; }

        [XmlAttribute(AttributeName = "lat")]
        public double Latitude { get; set; }

        [XmlAttribute(AttributeName = "elevation")]
        public double Elevation { get; set; }
    }
}
