/*
 * Carries extra appearance data: a geographic position and radar details, the latter read from a
 * separate XML namespace.
 */
using Telvonex.OptimizerCommon.Metadata.Analytics.RadarExtensions;
using System.Xml.Serialization;

namespace Telvonex.OptimizerCommon.Metadata.Analytics
{
    public class AppearanceExtension
    {
        public GeoLocation GeoLocation { get; set; }

        [XmlElement(Namespace = "http://www.camera-vendor.example/2017/radar/axrt")]
        public RadarObjectInfo RadarObjectInfo { get; set; }
    }
}
