/*
 * XML mapping for navigational data: a version attribute plus optional coordinates.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

namespace Telvonex.OptimizerCommon.Metadata.Extensions
{
    public class NavigationalData
    {
        public NavigationalData()
        {
            // Stays "1.0" when the version attribute is absent.
            Version = "1.0";
        }

        [System.Xml.Serialization.XmlAttribute("version")]
        public string Version { get; set; }

        public double? Longitude { get; set; }

        public double? Latitude { get; set; }
    }
}
