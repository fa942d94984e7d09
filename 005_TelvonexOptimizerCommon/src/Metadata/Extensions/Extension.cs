/*
 * XML mapping for extension content. An empty namespace means these elements are matched without a
 * namespace.
 */
using System.Xml;
using System.Xml.Serialization;

namespace Telvonex.OptimizerCommon.Metadata.Extensions
{
    public class Extension
    {
        [System.Xml.Serialization.XmlElement("NavigationalData", Namespace = "")]
        public NavigationalData NavigationalData { get; set; }

        [System.Xml.Serialization.XmlElement("MineNo", Namespace = "")]
        public MineNoExtension MineNo { get; set; }
    }
}
