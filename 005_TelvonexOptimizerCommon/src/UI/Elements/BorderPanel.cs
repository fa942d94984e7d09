/*
 * Panel whose background takes the theme's border color when a theme is applied.
 */
using System.Windows.Forms;

namespace Telvonex.OptimizerCommon.UI.Elements
{
    public class BorderPanel : Panel, ISupportTheme
    {
        public void ApplyTheme(Theme theme)
        {
            BackColor = theme.BorderColor;
        }
    }
}
