/*
 * Holds one colour as three XML attribute components and a colourspace name, and packs RGB values
 * into a single integer.
 */
namespace Telvonex.OptimizerCommon.Metadata.Analytics
{
    using System;
    using System.ComponentModel;
    using System.Xml.Serialization;

    [Localizable(false)]
    public class Color
    {
        [XmlAttribute(AttributeName = "X")]
        public double X { get; set; }

        [XmlAttribute(AttributeName = "Y")]
        public double Y { get; set; }

        [XmlAttribute(AttributeName = "Z")]
        public double Z { get; set; }

        [XmlAttribute(AttributeName = "Colorspace")]
        public string Colorspace { get; set; }

        public int ToRgbHexValue()
        {
            // An empty or missing colourspace counts as RGB; any other name throws.
            if (!string.IsNullOrEmpty(this.Colorspace) && this.Colorspace != "RGB")
            {
                throw new NotImplementedException("Colorspace \"" + Colorspace + "\" not supported");
            }

            // Each component is truncated to int and shifted into its own byte: X=255, Y=128, Z=0
            // gives 0xFF8000. Only components in 0 to 255 stay within their byte.
            return (int)(this.X) << 16 | (int)(this.Y) << 8 | (int)(this.Z);
        }
    }
}
