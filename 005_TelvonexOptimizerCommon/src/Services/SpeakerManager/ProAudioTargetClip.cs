using Telvonex.OptimizerCommon.Persistence.Stores.AudioProConfig;

namespace Telvonex.OptimizerCommon.Services.SpeakerManager
{
    /// <summary>
    /// Represents an audio target clip specific to the Pro audio target.
    /// </summary>
    internal class ProAudioTargetClip : IAudioTargetClip
    {
        private readonly AudioProAudioFile audioFile;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="ProAudioTargetClip"/> class.
        /// </summary>
        /// <param name="audioFile">The underlying <see cref="AudioProAudioFile"/> object.</param>
        public ProAudioTargetClip(AudioProAudioFile audioFile)
        {
            this.audioFile = audioFile;
        }

        /// <summary>
        /// Gets the name of the clip.
        /// </summary>
        public string Name => audioFile.Name;

        public string ClipId => audioFile.Id;

        internal AudioProAudioFile UnderlyingAudioFile => audioFile;
    }
}
