/*
 * Event data pairing an error message with the audio target it concerns; both are set once at
 * construction.
 */
namespace Telvonex.OptimizerCommon.Services.SpeakerManager
{
    using System;

    public class AudioActionErrorEventArgs : EventArgs
    {
        public AudioActionErrorEventArgs(string error, IAudioTarget audioTarget)
        {
            this.Error = error;
            this.AudioTarget = audioTarget;
        }

        public string Error { get; }

        public IAudioTarget AudioTarget { get; }
    }
}
