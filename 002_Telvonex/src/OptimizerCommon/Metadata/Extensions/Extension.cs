/*
 * Vendor extension block whose navigation and MineNo child elements are read with an empty
 * namespace rather than the parent's.
 */
namespace Telvonex.OptimizerCommon.Metadata.Extensions
{
    using System.Xml.Serialization;

    public class Extension
    {
        [XmlElement("NavigationalData", Namespace = "")]
        public NavigationalData NavigationalData { get; set; }

        [XmlElement("MineNo", Namespace = "")]
        public MineNoExtension MineNo { get; set; }
    }
}
