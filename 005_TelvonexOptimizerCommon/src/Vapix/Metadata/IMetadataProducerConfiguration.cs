/*
 * Checks support for metadata producer configuration, lists the producers, optionally with a
 * sample frame for each, and writes one producer back.
 */
using Telvonex.OptimizerCommon.Network;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Telvonex.OptimizerCommon.Vapix.Metadata
{
    public interface IMetadataProducerConfiguration
    {
        Task<bool> IsSupportedAsync(CancellationToken ct = default);
        Task<List<MetadataProducer>> ListAsync(bool includeSampleFrame, CancellationToken ct = default);
        Task SetAsync(MetadataProducer metadataProducer, CancellationToken ct = default);
    }
}
