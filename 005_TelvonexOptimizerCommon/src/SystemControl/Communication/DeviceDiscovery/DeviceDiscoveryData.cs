/*
 * Defines the serialized payloads for device discovery. A request envelope carries only
 * Parameters, which hold the filter text. Each reply envelope carries only a Response with one
 * batch of devices, and the other member is left null. JsonConstructor lets Json.NET fill the
 * get-only properties through the constructors.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Telvonex.OptimizerCommon.SystemControl.Communication.DeviceDiscovery
{
    [DataContract]
    [Localizable(false)]
    internal class DeviceDiscoveryData
    {
        [JsonConstructor]
        public DeviceDiscoveryData(DeviceDiscoveryParameters parameters = null, DeviceDiscoveryResponse response = null)
        {
            Parameters = parameters;
            Response = response;
        }

        /// <summary>
        /// The names are set explicitly so the wire keys stay the same even if the properties are
        /// renamed.
        /// </summary>
        [DataMember(Name = "Parameters")]
        public DeviceDiscoveryParameters Parameters { get; }

        [DataMember(Name = "Response")]
        public DeviceDiscoveryResponse Response { get; }
    }

    [DataContract]
    [Localizable(false)]
    internal class DeviceDiscoveryParameters
    {
        [JsonConstructor]
        public DeviceDiscoveryParameters(string filterText)
        {
            FilterText = filterText;
        }

        [DataMember]
        public string FilterText { get; }
    }

    [DataContract]
    [Localizable(false)]
    internal class DeviceDiscoveryResponse
    {
        [JsonConstructor]
        public DeviceDiscoveryResponse(List<DeviceInfo> devices)
        {
            Devices = devices;
        }

        [DataMember]
        public List<DeviceInfo> Devices { get; }
    }
}
