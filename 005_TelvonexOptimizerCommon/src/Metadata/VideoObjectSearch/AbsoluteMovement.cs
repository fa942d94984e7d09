/*
 * Serializable holder for an object's speed as a Measurement of average, max and min, stored under
 * the name Speed.
 */
using System.ComponentModel;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Telvonex.OptimizerCommon.Metadata.VideoObjectSearch
{
    [DataContract]
    [Localizable(false)]
    public class AbsoluteMovement
    {
        [JsonConstructor]
        public AbsoluteMovement(Measurement speedMetersPerSecond)
        {
            SpeedMetersPerSecond = speedMetersPerSecond;
        }

        [DataMember(Name = "Speed")]
        public Measurement SpeedMetersPerSecond { get; }
    }
}
