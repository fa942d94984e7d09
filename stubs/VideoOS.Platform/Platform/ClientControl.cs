// Stand-in for the VMS SDK (VideoOS.Platform), the host that is not served: the client-side services
// the project calls (current theme, auto-theming of controls).
using System.Windows.Forms;
using VideoOS.Platform.Client;

namespace VideoOS.Platform
{
    public class ClientControl
    {
        public static ClientControl Instance { get; } = new ClientControl();

        public ClientTheme Theme { get; } = new ClientTheme();

        /// <summary>Gives the control the current theme's colours now.</summary>
        public void RegisterUIControlForAutoTheming(Control control)
        {
            control.BackColor = Theme.BackgroundColor;
            control.ForeColor = Theme.TextColor;
        }

        public AudioPlayerControl GenerateAudioPlayerControl()
        {
            return new AudioPlayerControl();
        }

        public AudioPlayerControl GenerateAudioPlayerControl(WindowInformation windowInformation)
        {
            return new AudioPlayerControl();
        }
    }
}
