/*
 * Two doubles, x and y, serialized as XML attributes.
 */
using System.Xml.Serialization;

namespace Telvonex.OptimizerCommon.Metadata.Analytics
{
    public class Vector
    {
        /// <summary>
        /// XmlSerializer needs a parameterless constructor, which declaring the two-argument one
        /// would otherwise suppress.
        /// </summary>
        public Vector() { }

        public Vector(double x, double y)
        {
            X = x;
            Y = y;
        }

        [XmlAttribute(AttributeName = "x")]
        public double X { get; set; }

        [XmlAttribute(AttributeName = "y")]
        public double Y { get; set; }
    }
}
