using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Telvonex.OptimizerCommon.Vapix.Metadata
{
    /// <summary>
    /// Metadata producer
    /// </summary>
    [Localizable(false)]
    [DataContract]
    public class MetadataProducer
    {
        [JsonConstructor]
        public MetadataProducer(string name, string niceName, List<VideoChannel> videoChannels,
                                string sampleFrameXML)
        {
            Name = name;
            NiceName = niceName;
            VideoChannels = videoChannels;
            SampleFrameXML = sampleFrameXML;
        }

        /// <summary>
        /// Metadata producer name
        /// </summary>
        [DataMember(Name = "name")]
        public string Name { get; }

        /// <summary>
        /// Nice display name
        /// </summary>
        [DataMember(Name = "niceName")]
        public string NiceName { get; }

        /// <summary>
        /// Video channels that this producer generates metadata for
        /// </summary>
        [DataMember(Name = "videochannels")]
        public List<VideoChannel> VideoChannels { get; }

        /// <summary>
        /// Sample data of produced metadata
        /// </summary>
        [DataMember(Name = "sampleFrameXML")]
        public string SampleFrameXML { get; }
    }
}
