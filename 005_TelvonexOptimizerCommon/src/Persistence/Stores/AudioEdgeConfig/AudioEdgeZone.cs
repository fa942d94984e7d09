using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Telvonex.OptimizerCommon.Persistence.Stores.AudioEdgeConfig
{
    /// <summary>
    /// Defines an AudioEdge zone and its paging sources.
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/CameraAssistantExtension.Speaker.Common.AudioEdgeConfig")]
    public class AudioEdgeZone
    {
        [DataMember]
        public string Name { get; private set; }

        [DataMember]
        public bool IsStandalone { get; private set; }

        [DataMember]
        public bool IsSelfPaging { get; private set; }

        [DataMember]
        public string Id { get; private set; }

        [DataMember]
        public Guid SiteLeaderObjectId { get; private set; }     // Always required, even stand-alone zones will need a valid Guid

        /// <summary>
        /// Gets the ids for the MediaClip sources for this TZ for the multiselect controller.
        /// </summary>
        [DataMember]
        public List<Guid> MediaClipPagingSources { get; private set; } = new List<Guid>();

        /// <summary>
        /// Gets the ids for the Mic's for this TZ for the multiselect controller.
        /// </summary>
        [DataMember]
        public List<Guid> TransmitPagingSources { get; private set; } = new List<Guid>();

        /// <summary>
        /// Gets the ids for the AudioEdge speakers for this TZ. Not used in SpeakerExtension
        /// </summary>
        [IgnoreDataMember]
        public List<Guid> DevicesObjectIds { get; set; } = new List<Guid>();

        /// <summary>
        /// Gets the ips for the MediaClip sources for this TZ for the API controller.
        /// </summary>
        [IgnoreDataMember]
        public List<string> MediaClipPagingSourcesIps { get; private set; } = new List<string>();

        /// <summary>
        /// Gets the ips for the Mic's for this TZ for the API controller.
        /// </summary>
        [IgnoreDataMember]
        public List<string> TransmitPagingSourcesIps { get; private set; } = new List<string>();

        public AudioEdgeZone(string id, string name, bool standalone, Guid siteLeaderObjectId, bool isSelfPaging)
        {
            this.Id = id ?? throw new ArgumentNullException(nameof(id));
            if (siteLeaderObjectId == Guid.Empty)
            {
                throw new ArgumentException(nameof(SiteLeaderObjectId));
            }

            this.SiteLeaderObjectId = siteLeaderObjectId;
            Name = name;
            IsStandalone = standalone;
            IsSelfPaging = isSelfPaging;
        }

        /// <summary>
        /// Print the zone name.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }

}
