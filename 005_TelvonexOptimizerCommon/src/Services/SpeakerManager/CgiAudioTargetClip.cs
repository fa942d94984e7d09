/*
 * Wraps a parsed MediaClip as an audio target clip, exposing its name and its number as text as
 * the id.
 */
namespace Telvonex.OptimizerCommon.Services.SpeakerManager
{
    public class CgiAudioTargetClip : IAudioTargetClip
    {
        private readonly MediaClip mediaClip;

        public CgiAudioTargetClip(MediaClip mediaClip)
        {
            this.mediaClip = mediaClip;
        }

        public string Name => mediaClip.Name;
        public string ClipId => mediaClip.Number.ToString();

        /// <summary>
        /// StartAudioClipAsync uses this to find the same-named clip on each speaker.
        /// </summary>
        internal MediaClip UnderlyingClip => mediaClip;
    }
}
