/*
 * A polygon as an ordered list of points from repeated Point elements.
 */
namespace Telvonex.OptimizerCommon.Metadata.Analytics
{
    using System.Collections.Generic;
    using System.Xml.Serialization;

    public class Polygon
    {
        [XmlElement("Point")]
        public List<Vector> PointList { get; set; }
    }
}
