// Stand-in for the VMS SDK (VideoOS.Platform), the host that is not served: the client's current
// theme as ClientControl.Instance.Theme gives it; its colours follow ThemeType.
using System.Drawing;

namespace VideoOS.Platform.Client
{
    public class ClientTheme
    {
        public ThemeType ThemeType { get; set; } = ThemeType.Dark;

        public Color TextColor => ThemeType == ThemeType.Dark ? Color.FromArgb(230, 230, 230) : Color.FromArgb(31, 31, 31);

        public Color BackgroundColor => ThemeType == ThemeType.Dark ? Color.FromArgb(43, 43, 43) : Color.FromArgb(250, 250, 250);

        public Color SeparatorLinesColor => ThemeType == ThemeType.Dark ? Color.FromArgb(77, 77, 77) : Color.FromArgb(205, 205, 205);
    }
}
