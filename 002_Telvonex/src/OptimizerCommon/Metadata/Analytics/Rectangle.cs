/*
 * A box given by left, top, right and bottom attributes, with internal width and height derived
 * from them and skipped by the serializer.
 */
namespace Telvonex.OptimizerCommon.Metadata.Analytics
{
    using System.Xml.Serialization;

    public class Rectangle
    {
        [XmlAttribute(AttributeName = "left")]
        public double Left { get; set; }

        [XmlAttribute(AttributeName = "top")]
        public double Top { get; set; }

        [XmlAttribute(AttributeName = "right")]
        public double Right { get; set; }

        [XmlAttribute(AttributeName = "bottom")]
        public double Bottom { get; set; }

        [XmlIgnore]
        internal double Width
        {
            get
            {
                // Returns the absolute gap, so swapped edges still give a non-negative width: left
                // 10, right 4 gives 6.
                if (this.Right > this.Left)
                {
                    return this.Right - this.Left;
                }
                else
                {
                    return this.Left - this.Right;
                }
            }
        }

        [XmlIgnore]
        internal double Height
        {
            get
            {
                // Same rule as Width, so the result holds whichever way y grows: top 8, bottom 2
                // gives 6.
                if (this.Bottom > this.Top)
                {
                    return this.Bottom - this.Top;
                }
                else
                {
                    return this.Top - this.Bottom;
                }
            }
        }
    }
}
