/*
 * Payload for getSupportedMetadata, serialized as a producers array of names;
 * MetadataProducerConfiguration fills it with the name of every producer returned by listProducers
 * to fetch their sample frames.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Telvonex.OptimizerCommon.Vapix.Metadata
{
    /// <summary>
    /// GetSupportedMetadata request data
    /// </summary>
    [Localizable(false)]
    [DataContract]
    internal class GetSupportedMetadataRequestData
    {
        [JsonConstructor]
        public GetSupportedMetadataRequestData(List<string> producers)
        {
            Producers = producers;
        }

        /// <summary>
        /// List of metadata producer names
        /// </summary>
        [DataMember(Name = "producers")]
        public List<string> Producers { get; }
    }
}
