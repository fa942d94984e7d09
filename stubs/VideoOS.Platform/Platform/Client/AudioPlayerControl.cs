// Stand-in for the VMS SDK (VideoOS.Platform), the host that is not served: the client's older audio
// player, a WinForms control. Nothing plays here; it keeps its settings and its connection state
// (1 connected, 0 not).
using System.Windows.Forms;

namespace VideoOS.Platform.Client
{
    public class AudioPlayerControl : UserControl
    {
        public bool Mute { get; set; }

        public double Volume { get; set; } = 1.0;

        public int ConnectionState { get; private set; }

        public FQID MicrophoneFQID { get; set; }

        public FQID PlaybackControllerFQID { get; set; }

        public FQID SpeakerFQID { get; set; }

        public void Initialize()
        {
        }

        public void Connect() => ConnectionState = 1;

        public void Disconnect() => ConnectionState = 0;

        public void Close() => ConnectionState = 0;
    }
}
