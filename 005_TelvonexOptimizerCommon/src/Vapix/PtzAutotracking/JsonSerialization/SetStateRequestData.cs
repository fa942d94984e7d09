/*
 * Payload that switches autotracking on or off. Under DataContract only the member marked
 * DataMember is written, as the JSON boolean enabled.
 */
using System.ComponentModel;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Telvonex.OptimizerCommon.Vapix.PtzAutotracking.JsonSerialization
{
    [Localizable(false)]
    [DataContract]
    internal class SetStateRequestData
    {
        [JsonConstructor]
        public SetStateRequestData(bool enabled)
        {
            Enabled = enabled;
        }

        [DataMember(Name = "enabled")]
        public bool Enabled { get; }
    }
}
