using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using VideoOS.Platform;

namespace Telvonex.OptimizerCommon.Persistence.Stores.AudioLegacyConfig
{
    /// <summary>
    /// A group of speakers, zones and related cameras, kept per VMS folder.
    /// </summary>
    [DataContract]
    [KnownType(typeof(Zone))]
    public class AudioGroup
    {
        [DataMember]
        public FQID Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        /// <summary>Id of the parent group, or empty for a top-level group.</summary>
        [DataMember]
        public Guid Parent { get; set; }

        [DataMember]
        public List<FQID> SpeakerList { get; set; } = new List<FQID>();

        [DataMember]
        public List<FQID> CameraList { get; set; } = new List<FQID>();

        [DataMember]
        public List<Zone> ZoneList { get; set; } = new List<Zone>();

        [DataMember]
        public bool ShowInSidePanelList { get; set; }
    }
}
