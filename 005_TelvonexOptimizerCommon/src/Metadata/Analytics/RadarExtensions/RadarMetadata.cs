/*
 * Radar data for the appearance extension: a polar position with angle and range, a velocity with
 * speed and angle, and a size, each read from XML attributes with the names given.
 */
using System.Xml.Serialization;

namespace Telvonex.OptimizerCommon.Metadata.Analytics.RadarExtensions
{
	public class PolarCoordinate
	{
		[XmlAttribute(AttributeName = "angle")]
		public double Angle
		{
			get;
			set;
		}

		[XmlAttribute(AttributeName = "range")]
		public double Range
		{
			get;
			set;
		}
	}

    /// <summary>
    /// Each part is optional and stays null when its element is missing.
    /// </summary>
    public class RadarObjectInfo
	{
        public PolarCoordinate PolarCoordinate { get; set; }

        public Velocity Velocity { get; set; }

        public Size Size { get; set; }
    }

    public class Size
    {
        [XmlAttribute(AttributeName = "m")]
        public double Value { get; set; }
    }

	public class Velocity
	{
		[XmlAttribute(AttributeName = "m-s")]
		public double Speed
		{
			get;
			set;
		}

		[XmlAttribute(AttributeName = "angle")]
		public double Angle
		{
			get;
			set;
		}
	}

}
