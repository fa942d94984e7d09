/*
 * An audio player that supplies a WinForms control. The microphone, playback controller and
 * speaker are set by FQID. It exposes mute, volume and an integer connection state, with the
 * lifecycle calls Initialize, Connect, Disconnect and Close.
 */
using System.Windows.Forms;
using VideoOS.Platform;

namespace Telvonex.OptimizerCommon.Util.AudioPlayerService
{
    public interface IAudioPlayer
    {
        bool IsSpeakerSupported { get; }
        bool HasControl { get; }
        bool Mute { get; set; }
        int ConnectionState { get; }
        double Volume { get; set; }
        FQID MicrophoneFQID { get; set; }
        FQID PlaybackControllerFQID { get; set; }
        FQID SpeakerFQID { get; set; }

        void Initialize();
        void Connect();
        void Disconnect();
        void Close();
        Control GetControl();
    }
}
