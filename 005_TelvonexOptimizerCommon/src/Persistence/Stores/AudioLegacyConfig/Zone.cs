using System;
using System.Runtime.Serialization;
using VideoOS.Platform;

namespace Telvonex.OptimizerCommon.Persistence.Stores.AudioLegacyConfig
{
    /// <summary>
    /// A zone of a group: speakers played through their leader speaker.
    /// </summary>
    [DataContract]
    public class Zone : AudioGroup
    {
        [DataMember]
        public Guid IdGuid { get; set; }

        [DataMember]
        public FQID Leader { get; set; }
    }
}
