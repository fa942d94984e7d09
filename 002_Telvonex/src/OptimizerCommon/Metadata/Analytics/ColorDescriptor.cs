/*
 * Lists colour clusters, each from a repeated ColorCluster element with no wrapper element.
 */
namespace Telvonex.OptimizerCommon.Metadata.Analytics
{
    using System.Collections.Generic;
    using System.Xml.Serialization;

    public class ColorDescriptor
    {
        [XmlElement("ColorCluster")]
        public List<ColorCluster> ColorClusters { get; set; }
    }
}
