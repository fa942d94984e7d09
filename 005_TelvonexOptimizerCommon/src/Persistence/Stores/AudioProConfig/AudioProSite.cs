using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Telvonex.OptimizerCommon.Persistence.Stores.AudioProConfig
{
    /// <summary>
    /// A site of the audio manager and the VMS speakers that play its audio.
    /// </summary>
    [DataContract]
    public class AudioProSite
    {
        public AudioProSite(string id, string name, List<Guid> speakerIds)
        {
            Id = id;
            Name = name;
            SpeakerIds = speakerIds ?? new List<Guid>();
        }

        [DataMember]
        public string Id { get; private set; }

        [DataMember]
        public string Name { get; private set; }

        [DataMember]
        public List<Guid> SpeakerIds { get; private set; }
    }
}
