/*
 * Reply payload for both listProducers and getSupportedMetadata, read from a producers array; from
 * the second reply only each producer's name and sample frame are used.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Telvonex.OptimizerCommon.Vapix.Metadata
{
    /// <summary>
    /// MetadataProducersInfo data
    /// </summary>
    [Localizable(false)]
    [DataContract]
    public class MetadataProducersInfoData
    {
        [JsonConstructor]
        public MetadataProducersInfoData(List<MetadataProducer> producers)
        {
            Producers = producers;
        }

        /// <summary>
        /// List of metadata producers
        /// </summary>
        [DataMember(Name = "producers")]
        public List<MetadataProducer> Producers { get; }
    }
}
