using System;
using System.Runtime.Serialization;
using VideoOS.Platform;

namespace Telvonex.OptimizerCommon.Persistence.Stores.AudioLegacyConfig
{
    /// <summary>
    /// A zone of an audio group: its speakers are reached through the leader speaker.
    /// </summary>
    [DataContract]
    public class Zone : AudioGroup
    {
        [DataMember]
        private Guid leaderId;

        [DataMember]
        public Guid IdGuid { get; set; }

        public FQID Leader { get; set; }

        [OnSerializing]
        private void OnZoneSerializing(StreamingContext context)
        {
            leaderId = Leader?.ObjectId ?? Guid.Empty;
        }

        [OnDeserialized]
        private void OnZoneDeserialized(StreamingContext context)
        {
            Leader = Find(leaderId, Kind.Speaker);
        }
    }
}
