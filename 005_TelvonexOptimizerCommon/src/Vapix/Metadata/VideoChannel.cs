using System.ComponentModel;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Telvonex.OptimizerCommon.Vapix.Metadata
{
    /// <summary>
    /// Metadata producer video channel data
    /// </summary>
    [Localizable(false)]
    [DataContract]
    public class VideoChannel
    {
        [JsonConstructor]
        public VideoChannel(int channel, bool enabled)
        {
            Channel = channel;
            Enabled = enabled;
        }

        /// <summary>
        /// Real video channel number on the device
        /// </summary>
        [DataMember(Name = "channel")]
        public int Channel { get; }

        [DataMember(Name = "enabled")]
        public bool Enabled { get; set; }
    }
}
