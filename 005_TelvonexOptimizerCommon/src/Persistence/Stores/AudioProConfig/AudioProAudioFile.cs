using System.Runtime.Serialization;

namespace Telvonex.OptimizerCommon.Persistence.Stores.AudioProConfig
{
    /// <summary>
    /// An audio clip held by the audio manager.
    /// </summary>
    [DataContract]
    public class AudioProAudioFile
    {
        public AudioProAudioFile(string id, string name)
        {
            Id = id;
            Name = name;
        }

        [DataMember]
        public string Id { get; private set; }

        [DataMember]
        public string Name { get; private set; }
    }
}
