using System.Xml.Serialization;

// ReSharper disable CheckNamespace
namespace Telvonex.OptimizerCommon.Metadata.Ptz
// ReSharper restore CheckNamespace
{
    /// <summary>
    /// Status for the movement of a device with pan, tilt and zoom capabilities/>
    /// </summary>
    public enum MoveStatus
    {
        /// <summary>
        /// Device is at rest
        /// </summary>
        [XmlEnum(Name = "IDLE")]
        Idle,

        /// <summary>
        /// Device is moving
        /// </summary>
        [XmlEnum(Name = "MOVING")]
        Moving,

        /// <summary>
        /// Status of device movement is not known
        /// </summary>
        [XmlEnum(Name = "UNKNOWN")]
        Unknown
    }

}
