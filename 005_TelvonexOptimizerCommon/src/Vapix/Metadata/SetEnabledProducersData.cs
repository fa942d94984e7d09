/*
 * Request payload for setEnabledProducers, serialized as a producers array of full
 * MetadataProducer objects including channels and sample frame; SetAsync sends a list holding one
 * producer per call.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Telvonex.OptimizerCommon.Vapix.Metadata
{
    /// <summary>
    /// SetEnabledProducersData data
    /// </summary>
    [Localizable(false)]
    [DataContract]
    internal class SetEnabledProducersData
    {
        [JsonConstructor]
        public SetEnabledProducersData(List<MetadataProducer> producers)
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
