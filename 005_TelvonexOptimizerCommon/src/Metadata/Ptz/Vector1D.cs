/*
 * XML mapping for a one-axis PTZ value, with its coordinate space attribute.
 */
using System.Xml;
using System.Xml.Serialization;

namespace Telvonex.OptimizerCommon.Metadata.Ptz
{
    public class Vector1D
    {
        [XmlAttribute(AttributeName = "x")]
        public double X { get; set; }

        [XmlAttribute(AttributeName = "space")]
        public string Space { get; set; }
    }
}
