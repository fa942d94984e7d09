/*
 * Groups the options of the container, forensic and vehicle search agents into one data contract,
 * each starting from its own defaults, together with a version number for the stored layout.
 */
using System;
using System.Runtime.Serialization;

namespace Telvonex.OptimizerCommon.Persistence.Stores.MetadataSearchConfig
{
    /// <summary>
    /// The search agents' options stored in the VMS.
    /// </summary>
    [DataContract]
    public class MetadataSearchConfiguration
    {
        public static Version CurrentVersion { get; } = new Version(1, 0);

        [DataMember]
        public Version Version { get; set; } = CurrentVersion;

        [DataMember]
        public ContainerSearchOptions ContainerSearchOptions { get; set; } = new ContainerSearchOptions();

        [DataMember]
        public ForensicSearchOptions ForensicSearchOptions { get; set; } = new ForensicSearchOptions();

        [DataMember]
        public VehicleSearchOptions VehicleSearchOptions { get; set; } = new VehicleSearchOptions();
    }
}
