using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Telvonex.OptimizerCommon.Persistence.Stores.AudioLegacyConfig
{
    /// <summary>
    /// The audio groups of a site, by the id of the speaker folder each group stands for.
    /// </summary>
    [DataContract]
    public class AudioConfiguration
    {
        public static Version CurrentVersion { get; } = new Version(1, 0);

        [DataMember]
        public Version Version { get; set; } = CurrentVersion;

        [DataMember]
        public Dictionary<Guid, AudioGroup> FolderToAudioGroupMap { get; set; } = new Dictionary<Guid, AudioGroup>();
    }
}
