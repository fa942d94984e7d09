/*
 * Empty payload for the state query; having no DataMember, it serializes to an empty JSON object
 * as the request data.
 */
using System.ComponentModel;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Telvonex.OptimizerCommon.Vapix.PtzAutotracking.JsonSerialization
{
    [Localizable(false)]
    [DataContract]
    internal class GetStateRequestData
    {
        [JsonConstructor]
        public GetStateRequestData()
        {
        }
    }
}
