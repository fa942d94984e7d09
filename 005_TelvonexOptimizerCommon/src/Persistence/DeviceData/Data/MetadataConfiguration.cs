/*
 * Serializable metadata settings: flags for consolidated metadata support and enablement, plus
 * analytics capabilities. The capabilities are not serialized as an object; the Capabilities
 * setter splits the state into two private int members, and the getter rebuilds a new
 * AnalyticsCapabilitiesState from them on each read.
 */
using System.Runtime.Serialization;

namespace Telvonex.OptimizerCommon.Persistence.DeviceData.Data
{
    [DataContract]
    public class MetadataConfiguration
    {
        public MetadataConfiguration()
        {
            Capabilities = new AnalyticsCapabilitiesState();
            IsConsolidatedMetadataSupported = false;
            IsConsolidatedMetadataEnabled = false;
        }

        public MetadataConfiguration(AnalyticsCapabilitiesState capabilities,
            bool isConsolidatedMetadataSupported, 
            bool isConsolidatedMetadataEnabled)
        {
            Capabilities = capabilities;
            IsConsolidatedMetadataSupported = isConsolidatedMetadataSupported;
            IsConsolidatedMetadataEnabled = isConsolidatedMetadataEnabled;
        }

        [IgnoreDataMember]
        public AnalyticsCapabilitiesState Capabilities
        {
            get
            {
                // The ints are cast back without checks, so values outside the enum's named
                // members still round-trip unchanged.
                return new AnalyticsCapabilitiesState((AnalyticsCapabilities)AllCapabilities, (AnalyticsCapabilities)EnabledCapabilities);
            }

            set
            {
                // Assigning null throws here, because value.All is read.
                AllCapabilities = (int)value.All;
                EnabledCapabilities = (int)value.Enabled;
            }
        }

        [DataMember]
        public bool IsConsolidatedMetadataSupported { get; set; }

        [DataMember]
        public bool IsConsolidatedMetadataEnabled { get; set; }

        [DataMember]
        private int AllCapabilities { get; set; }
        [DataMember]
        private int EnabledCapabilities { get; set; }
    }
}
