/*
 * Adapts the SDK's non-visual AudioPlayer to IAudioPlayer by passing every property and call
 * straight through. It has no control to host, and speakers are always available.
 */
using System;
using System.Windows.Forms;
using VideoOS.Platform;
using VideoOS.Platform.Client;

namespace Telvonex.OptimizerCommon.Util.AudioPlayerService
{
    public class XProtectAudioPlayer : IAudioPlayer
    {
        private readonly AudioPlayer audioPlayer;

        public XProtectAudioPlayer()
        {
            audioPlayer = new AudioPlayer();
        }

        /// <summary>
        /// Creates the player bound to the given playback controller.
        /// </summary>
        public XProtectAudioPlayer(FQID playbackControllerFqid)
        {
            audioPlayer = new AudioPlayer(playbackControllerFqid);
        }

        /// <summary>
        /// False because there is no visual control; callers must check this before calling
        /// GetControl.
        /// </summary>
        public bool HasControl => false;

        public bool IsSpeakerSupported => true;

        public bool Mute 
        {
            get => audioPlayer.Mute;
            set => audioPlayer.Mute = value;
        }

        public int ConnectionState => audioPlayer.ConnectionState;

        public double Volume 
        {
            get => audioPlayer.Volume;
            set => audioPlayer.Volume = value;
        }

        public FQID MicrophoneFQID 
        {
            get => audioPlayer.MicrophoneFQID;
            set => audioPlayer.MicrophoneFQID = value;
        }

        public FQID PlaybackControllerFQID 
        {
            get => audioPlayer.PlaybackControllerFQID;
            set => audioPlayer.PlaybackControllerFQID = value;
        }

        public FQID SpeakerFQID 
        {
            get => audioPlayer.SpeakerFQID;
            set => audioPlayer.SpeakerFQID = value;
        }

        public void Initialize() => audioPlayer.Initialize();

        public void Connect() => audioPlayer.Connect();

        public void Disconnect() => audioPlayer.Disconnect();

        public void Close() => audioPlayer.Close();

        /// <summary>
        /// Always throws; callers use HasControl to avoid reaching this.
        /// </summary>
        public Control GetControl() => throw new NotImplementedException("New AudioPlayer class doesn't have a control.");
    }
}
