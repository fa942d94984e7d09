/*
 * Colour of lower-body clothing, with its element placed in the ONVIF schema namespace.
 */
namespace Telvonex.OptimizerCommon.Metadata.Analytics
{
    using System.Xml.Serialization;

    public class Bottoms
    {
        [XmlElement(Namespace = "http://www.onvif.org/ver10/schema")]
        public ColorDescriptor Color { get; set; }
    }
}
