/*
 * Data-contract options listing which forensic search properties are enabled. All of them default
 * to true except Speed and LicensePlate, which take the smart client's offline-mode flag when an
 * instance is created.
 */
using System.Runtime.Serialization;
using VideoOS.Platform;

namespace Telvonex.OptimizerCommon.Persistence.Stores.MetadataSearchConfig
{
    [DataContract]
    public class ForensicSearchOptions : SearchAgentOptions
    {
        [DataMember]
        public bool Region { get; set; } = true;

        [DataMember]
        public bool Direction { get; set; } = true;

        [DataMember]
        public bool ObjectType { get; set; } = true;

        [DataMember]
        public bool VehicleColor { get; set; } = true;

        [DataMember]
        public bool UpperBodyClothingColor { get; set; } = true;

        [DataMember]
        public bool LowerBodyClothingColor { get; set; } = true;

        [DataMember]
        public bool TimeOfDay { get; set; } = true;

        [DataMember]
        public bool MinimumSceneTime { get; set; } = true;

        [DataMember]
        public bool SwayingObjectAmount { get; set; } = true;

        /// <summary>
        /// This is evaluated each time an instance is constructed, so the default depends on the
        /// offline-mode state at that moment.
        /// </summary>
        [DataMember]
        public bool Speed { get; set; } = EnvironmentManager.Instance.SmartClientInOfflineMode;

        [DataMember]
        public bool LicensePlate { get; set; } = EnvironmentManager.Instance.SmartClientInOfflineMode;

        /// <summary>
        /// Passes a constant true to the base, whereas ContainerSearchOptions passes the
        /// offline-mode flag.
        /// </summary>
        public ForensicSearchOptions() : base(true) { }
    }
}
