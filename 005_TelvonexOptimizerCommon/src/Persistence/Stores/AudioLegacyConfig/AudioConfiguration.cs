/*
 * Serialized form of the legacy audio settings. A new instance is stamped with CurrentVersion 1.0,
 * while a deserialized one carries the version it was saved with.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Telvonex.OptimizerCommon.Persistence.Stores.AudioLegacyConfig
{
    [DataContract]
    public class AudioConfiguration
    {
        public static Version CurrentVersion { get; } = new Version(1, 0);

        [DataMember]
        public Version Version { get; set; } = CurrentVersion;

        /// <summary>The audio group of each VMS folder, by folder id.</summary>
        [DataMember]
        public Dictionary<Guid, AudioGroup> FolderToAudioGroupMap { get; set; } = new Dictionary<Guid, AudioGroup>();
    }
}
