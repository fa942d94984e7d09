using System.Runtime.Serialization;

namespace Telvonex.OptimizerCommon.Persistence.Stores.MetadataSearchConfig
{
    /// <summary>
    /// Options of one search agent; the agent is on or off by its own default.
    /// </summary>
    [DataContract]
    [KnownType(typeof(ContainerSearchOptions))]
    [KnownType(typeof(ForensicSearchOptions))]
    [KnownType(typeof(VehicleSearchOptions))]
    public abstract class SearchAgentOptions
    {
        protected SearchAgentOptions(bool enabled)
        {
            Enabled = enabled;
        }

        [DataMember]
        public bool Enabled { get; set; }
    }
}
