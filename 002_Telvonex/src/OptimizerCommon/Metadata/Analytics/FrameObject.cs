/*
 * One tracked object in a frame: the id attribute, appearance and velocity map to XML, while both
 * timestamps and the transformation are skipped by the serializer.
 */
using System;

namespace Telvonex.OptimizerCommon.Metadata.Analytics
{
    using System.Xml.Serialization;

    public class FrameObject
    {
        [XmlAttribute(AttributeName = "ObjectId")]
        public int ObjectId { get; set; }

        public Appearance Appearance { get; set; }

        public double VelocityX { get; set; }

        public double VelocityY { get; set; }

        /// <summary>
        /// Holds its default after reading XML until code sets it.
        /// </summary>
        [XmlIgnore]
        public DateTime DeviceUtcTime { get; set; }

        [XmlIgnore]
        public DateTime VmsUtcTime { get; set; }

        [XmlIgnore]
        public Transformation Transformation { get; set; }
    }
}
