using System.Xml.Serialization;

namespace Telvonex.OptimizerCommon.Metadata.Analytics
{
    /// <summary>
    /// Info about what the detected person is wearing on its top (shirt, jacket etc.)
    /// </summary>
    public class Tops
    {
        /// <summary>
        /// Tops color
        /// </summary>
        [XmlElement(Namespace = "http://www.onvif.org/ver10/schema")]
        public ColorDescriptor Color { get; set; }
    }
}
