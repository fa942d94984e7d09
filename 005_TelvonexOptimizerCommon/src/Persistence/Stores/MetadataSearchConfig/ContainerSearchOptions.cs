using System.Runtime.Serialization;
using VideoOS.Platform;

namespace Telvonex.OptimizerCommon.Persistence.Stores.MetadataSearchConfig
{
    /// <summary>
    /// Set which search agent property items that should be able to search on.
    /// 
    /// Should be a subset of the availible items in the search agent.
    /// </summary>
    [DataContract]
    public class ContainerSearchOptions : SearchAgentOptions
    {
        [DataMember]
        public bool ContainerCode { get; set; } = true;

        [DataMember]
        public bool ContainerOwner { get; set; } = true;

        [DataMember]
        public bool ContainerOwnerCode { get; set; } = true;

        [DataMember]
        public bool ContainerSize { get; set; } = true;

        [DataMember]
        public bool ContainerSizeCode { get; set; } = true;

        [DataMember]
        public bool ContainerOrigin { get; set; } = true;
        
        [DataMember]
        public bool ContainerValidation { get; set; } = true;


        public ContainerSearchOptions() : base(EnvironmentManager.Instance.SmartClientInOfflineMode)
        {
        }
    }
}
