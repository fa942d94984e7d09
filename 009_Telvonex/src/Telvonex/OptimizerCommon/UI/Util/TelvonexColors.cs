using System.Drawing;

namespace Telvonex.OptimizerCommon.UI.Util
{
    /// <summary>
    /// Telvonex colors to be used for UI components
    /// </summary>
    internal static class TelvonexColors
    {
        /// <summary>
        /// Blue color 2
        /// </summary>
        public static readonly Color Blue2 = Color.FromArgb(120, 217, 255);
        /// <summary>
        /// Blue color 3
        /// </summary>
        public static readonly Color Blue3 = Color.FromArgb(61, 200, 255);
        /// <summary>
        /// Blue color 4
        /// </summary>
        public static readonly Color Blue4 = Color.FromArgb(0, 157, 220);
        /// <summary>
        /// Blue color 5
        /// </summary>
        public static readonly Color Blue5 = Color.FromArgb(0, 130, 181);

        /// <summary>
        /// Green color
        /// </summary>
        public static readonly Color Green = Color.FromArgb(141, 198, 63);

        /// <summary>
        /// Grey color 1
        /// </summary>
        public static readonly Color Grey1 = Color.FromArgb(250, 250, 250);
        /// <summary>
        /// Grey color 2
        /// </summary>
        public static readonly Color Grey2 = Color.FromArgb(244, 244, 244);
        /// <summary>
        /// Grey color 3
        /// </summary>
        public static readonly Color Grey3 = Color.FromArgb(230, 230, 230);
        /// <summary>
        /// Grey color 4
        /// </summary>
        public static readonly Color Grey4 = Color.FromArgb(205, 205, 205);
        /// <summary>
        /// Grey color 5
        /// </summary>
        public static readonly Color Grey5 = Color.FromArgb(178, 178, 178);
        /// <summary>
        /// Grey color 6
        /// </summary>
        public static readonly Color Grey6 = Color.FromArgb(140, 140, 140);
        /// <summary>
        /// Grey color 7
        /// </summary>
        public static readonly Color Grey7 = Color.FromArgb(102, 102, 102);
        /// <summary>
        /// Grey color 8
        /// </summary>
        public static readonly Color Grey8 = Color.FromArgb(77, 77, 77);
        /// <summary>
        /// Grey color 9
        /// </summary>
        public static readonly Color Grey9 = Color.FromArgb(55, 55, 55);
        /// <summary>
        /// Grey color 10
        /// </summary>
        public static readonly Color Grey10 = Color.FromArgb(43, 43, 43);
        /// <summary>
        /// Grey color 11
        /// </summary>
        public static readonly Color Grey11 = Color.FromArgb(31, 31, 31);

        /// <summary>
        /// Red color
        /// </summary>
        public static readonly Color Red = Color.FromArgb(237, 26, 59);

        /// <summary>
        /// Yellow color 1
        /// </summary>
        public static readonly Color Yellow1 = Color.FromArgb(255, 248, 227);
        /// <summary>
        /// Yellow color 2
        /// </summary>
        public static readonly Color Yellow2 = Color.FromArgb(255, 233, 169);
        /// <summary>
        /// Yellow color 3
        /// </summary>
        public static readonly Color Yellow3 = Color.FromArgb(255, 219, 110);
        /// <summary>
        /// Yellow color 4
        /// </summary>
        public static readonly Color Yellow4 = Color.FromArgb(255, 204, 51);
        /// <summary>
        /// Yellow color 5
        /// </summary>
        public static readonly Color Yellow5 = Color.FromArgb(240, 180, 0);
    }
}
