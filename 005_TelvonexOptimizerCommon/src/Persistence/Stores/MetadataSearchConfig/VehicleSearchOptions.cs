using System.Runtime.Serialization;
using VideoOS.Platform;

namespace Telvonex.OptimizerCommon.Persistence.Stores.MetadataSearchConfig
{
    /// <summary>
    /// Set which search agent property items that should be able to search on.
    /// 
    /// Should be a subset of the available items in the search agent.
    /// </summary>
    [DataContract]
    public class VehicleSearchOptions : SearchAgentOptions
    {
        [DataMember]
        public bool LicensePlate { get; set; } = true;

        [DataMember]
        public bool Direction { get; set; } = true;

        [DataMember]
        public bool Country { get; set; } = true;

        [DataMember]
        public bool VehicleType { get; set; } = true;

        [DataMember]
        public bool Brand { get; set; } = true;

        [DataMember]
        public bool Model { get; set; } = true;

        [DataMember]
        public bool Color { get; set; } = true;

        /// <summary>
        /// Serialized under the name "Region".
        /// </summary>
        [DataMember(Name = "Region")]
        public bool RegionOfOrigin { get; set; } = true;

        public VehicleSearchOptions() : base(true) { }
    }
}
