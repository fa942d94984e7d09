/*
 * Holds a named set of colors and a theme hint for themed controls. The constructor fills a light
 * default named Default, and callers can change any value through the setters; BorderPanel, for
 * example, reads BorderColor.
 */
using System.ComponentModel;
using System.Drawing;
using Telvonex.OptimizerCommon.UI.Util;

namespace Telvonex.OptimizerCommon.UI
{
    [Localizable(false)]
    public class Theme
    {
        public Theme()
        {
            Name = "Default";
            BackColor = Color.White;
            ForeColor = TelvonexColors.Grey7;
            SelectedBackColor = TelvonexColors.Blue4;
            SelectedForeColor = Color.White;
            BorderColor = TelvonexColors.Grey5;
            ThemeHint = ThemeHint.Light;
        }

        public string Name { get; set; }
        public Color BackColor { get; set; }
        public Color ForeColor { get; set; }
        public Color SelectedBackColor { get; set; }
        public Color SelectedForeColor { get; set; }
        public Color BorderColor { get; set; }
        public ThemeHint ThemeHint { get; set; } 
    }
}
