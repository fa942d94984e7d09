/*
 * Serialized audio manager settings: sites, zones, clips, and a map from each camera id to the ids
 * of its zones. Version, Sites and CameraRelations have private setters, so code outside changes
 * the sites and relations only through the list and dictionary themselves.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Telvonex.OptimizerCommon.Persistence.Stores.AudioProConfig
{
    [DataContract]
    internal class AudioProConfiguration
    {
        public static Version CurrentVersion { get; } = new Version(1, 0);

        [DataMember]
        public Version Version { get; private set; } = CurrentVersion;

        [DataMember]
        public List<AudioProSite> Sites { get; private set; } = new List<AudioProSite>();

        [DataMember]
        public List<AudioProZone> Zones { get; set; } = new List<AudioProZone>();

        [DataMember]
        public List<AudioProAudioFile> AudioFiles { get; set; } = new List<AudioProAudioFile>();

        [DataMember]
        public Dictionary<string, List<string>> CameraRelations { get; private set; } = new Dictionary<string, List<string>>();
    }
}
