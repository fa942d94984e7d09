/*
 * Payload naming the target to track. The integer is written as targetId, and the JsonConstructor
 * lets the same type be read back.
 */
using System.ComponentModel;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Telvonex.OptimizerCommon.Vapix.PtzAutotracking.JsonSerialization
{
    [Localizable(false)]
    [DataContract]
    internal class SetTargetRequestData
    {
        [JsonConstructor]
        public SetTargetRequestData(int targetId)
        {
            TargetId = targetId;
        }

        [DataMember(Name = "targetId")]
        public int TargetId { get; }
    }
}
