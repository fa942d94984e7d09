/*
 * Holds the audio settings that are saved as one data contract: the audio management mode (Edge
 * unless set), whether the mode prompt was shown, the last chosen target id and the last clip id
 * for each target id.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Telvonex.OptimizerCommon.Persistence.Stores.CommonAudioConfig
{
    [DataContract]
    internal class CommonAudioConfiguration
    {
        [DataMember]
        public AudioManagementMode AudioManagementMode { get; set; } = AudioManagementMode.Edge;

        [DataMember]
        public bool ShownAudioManagementModePrompt { get; set; }

        [DataMember]
        public string LastSelectedAudioTargetId { get; set; }

        [DataMember]
        public Dictionary<string, string> LastAudioClips { get; private set; } = new Dictionary<string, string>();
    }
}
