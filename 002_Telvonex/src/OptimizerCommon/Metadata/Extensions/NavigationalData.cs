/*
 * Optional longitude and latitude, tagged with a version attribute.
 */
namespace Telvonex.OptimizerCommon.Metadata.Extensions
{
    using System;
    using System.Xml.Serialization;

    public class NavigationalData
    {
        public NavigationalData()
        {
            // The constructor runs before attributes are read, so the version stays 1.0 when the
            // XML omits it.
            this.Version = "1.0";
        }

        [XmlAttribute("version")]
        public string Version { get; set; }

        public double? Longitude { get; set; }

        public double? Latitude { get; set; }
    }
}
