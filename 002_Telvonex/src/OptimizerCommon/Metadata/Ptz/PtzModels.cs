/*
 * Models PTZ status in a metadata stream: a time, pan-tilt and zoom positions as vectors tagged
 * with a coordinate space, and a move state for each axis.
 */
using System.Xml.Serialization;

namespace Telvonex.OptimizerCommon.Metadata.Ptz
{
    using System;

    public class Position
    {
        public Vector2D PanTilt { get; set; }

        public Vector1D Zoom { get; set; }
    }

    public class PTZMoveStatus
    {
        /// <summary>
        /// Nullable, so an absent element stays null instead of the enum's first value.
        /// </summary>
        public MoveStatus? PanTilt { get; set; }

        public MoveStatus? Zoom { get; set; }
    }

    public class PTZStatus
    {
        public DateTime UtcTime { get; set; }

        public Position Position { get; set; }

        public PTZMoveStatus MoveStatus { get; set; }
    }

    public class PTZStream
    {
        public PTZStatus PTZStatus { get; set; }
    }

    public class UtcTime
    {
    }

    public class Vector1D
    {
        [XmlAttribute(AttributeName = "x")]
        public double X { get; set; }

        /// <summary>
        /// Names the coordinate space the x value is given in.
        /// </summary>
        [XmlAttribute(AttributeName = "space")]
        public string Space { get; set; }
    }

    public class Vector2D
    {
        [XmlAttribute(AttributeName = "x")]
        public double X { get; set; }

        [XmlAttribute(AttributeName = "y")]
        public double Y { get; set; }

        [XmlAttribute(AttributeName = "space")]
        public string Space { get; set; }
    }
}
