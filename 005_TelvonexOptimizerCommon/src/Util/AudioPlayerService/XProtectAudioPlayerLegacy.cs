/*
 * Adapts the SDK's AudioPlayerControl, a Windows Forms control, to IAudioPlayer, passing every
 * property and call through to it. Speaker access is gated on the client version.
 */
using Telvonex.OptimizerCommon.Administration;
using System;
using System.ComponentModel;
using System.Windows.Forms;
using VideoOS.Platform;
using VideoOS.Platform.Client;

namespace Telvonex.OptimizerCommon.Util.AudioPlayerService
{
    public class XProtectAudioPlayerLegacy : IAudioPlayer
    {
        private readonly AudioPlayerControl audioPlayerControl;

        public XProtectAudioPlayerLegacy()
        {
            audioPlayerControl = ClientControl.Instance.GenerateAudioPlayerControl();
        }

        /// <summary>
        /// Creates the control bound to the given window information instead of the default one.
        /// </summary>
        public XProtectAudioPlayerLegacy(WindowInformation windowInformation)
        {
            audioPlayerControl = ClientControl.Instance.GenerateAudioPlayerControl(windowInformation);
        }

        /// <summary>
        /// Re-evaluated on every read; true from 2018 R2 onward.
        /// </summary>
        public bool IsSpeakerSupported => XProtectVersionService.IsSameOrNewerClientVersion(XProtectVersions.Version2018R2);

        /// <summary>
        /// Always true because GetControl returns the wrapped control, which the caller can host in
        /// a form.
        /// </summary>
        public bool HasControl => true;

        public bool Mute
        {
            get => audioPlayerControl.Mute;
            set => audioPlayerControl.Mute = value;
        }

        public int ConnectionState => audioPlayerControl.ConnectionState;

        public double Volume
        {
            get => audioPlayerControl.Volume;
            set => audioPlayerControl.Volume = value;
        }

        public FQID MicrophoneFQID
        {
            get => audioPlayerControl.MicrophoneFQID;
            set => audioPlayerControl.MicrophoneFQID = value;
        }

        public FQID PlaybackControllerFQID
        {
            get => audioPlayerControl.PlaybackControllerFQID;
            set => audioPlayerControl.PlaybackControllerFQID = value;
        }

        public FQID SpeakerFQID
        {
            // On clients older than 2018 R2 both reading and writing the speaker throw
            // NotSupportedException, so callers should check IsSpeakerSupported first.
            get => IsSpeakerSupported ? GetSpeakerFqid() : throw new NotSupportedException("No speaker support in 2018 R1 and older");
            set
            {
                if (IsSpeakerSupported)
                {
                    SetSpeakerFqid(value);
                }
                else
                {
                    throw new NotSupportedException("No speaker support in 2018 R1 and older");
                }
            }
        }

        public void Initialize() => audioPlayerControl.Initialize();

        public void Connect() => audioPlayerControl.Connect();

        public void Disconnect() => audioPlayerControl.Disconnect();

        /// <summary>
        /// Closes the player and then disposes the control, so the instance cannot be used after
        /// Close.
        /// </summary>
        public void Close()
        {
            audioPlayerControl.Close();
            ((Component)audioPlayerControl).Dispose();
        }

        public Control GetControl() => audioPlayerControl;

        private FQID GetSpeakerFqid() => audioPlayerControl.SpeakerFQID;

        private void SetSpeakerFqid(FQID fqid) => audioPlayerControl.SpeakerFQID = fqid;
    }
}
