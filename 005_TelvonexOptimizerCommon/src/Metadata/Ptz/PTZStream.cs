using System.Xml.Serialization;

namespace Telvonex.OptimizerCommon.Metadata.Ptz
{   /// <summary>
    /// Contains PTZ metadata
    /// </summary>
    [XmlRoot("PTZStream", Namespace = "http://www.onvif.org/ver10/schema")]
    public class PTZStream
    {
        /// <summary>
        /// Position of pan, tilt and zoom for the stream.
        /// </summary>
        public PTZStatus PTZStatus { get; set; }
    }
}
