/*
 * Lists and enables analytics metadata producers through analyticsmetadataconfig.cgi, reaching the
 * device via the driver of the IApiDiscoveryService it is given. Each public call first confirms
 * through discovery that the analytics-metadata-config API exists and throws
 * NotImplementedException otherwise. ListAsync posts listProducers and, when sample frames are
 * requested, makes a second getSupportedMetadata call and merges the returned sample XML into
 * copies of the listed producers, matched by name.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Telvonex.OptimizerCommon.Vapix.ApiDiscovery;
using Newtonsoft.Json;

namespace Telvonex.OptimizerCommon.Vapix.Metadata
{
    /// <summary>
    /// Metadata producer API
    /// </summary>
    [Localizable(false)]
    public class MetadataProducerConfiguration : IMetadataProducerConfiguration
    {
        private static readonly string ApiId = "analytics-metadata-config";
        private static readonly string EndPoint = "telvonex-cgi/analyticsmetadataconfig.cgi";
        private static readonly string ApiVersion = "1.0";
        private readonly IApiDiscoveryService apiDiscoveryService;

        public MetadataProducerConfiguration(IApiDiscoveryService apiDiscoveryService)
        {
            this.apiDiscoveryService = apiDiscoveryService;
        }

        /// <inheritdoc />
        public async Task<bool> IsSupportedAsync(CancellationToken ct = default)
        {
            return await apiDiscoveryService.GetApiSupportAsync(ApiId, null, null, ct);
        }

        /// <inheritdoc />
        public async Task<List<MetadataProducer>> ListAsync(bool includeSampleFrame, CancellationToken ct = default)
        {
            await ThrowIfNotSupportedAsync(ct);

            var request = new JsonBaseRequest<object>(ApiVersion, "listProducers", null);
            var responseString = await apiDiscoveryService.DeviceDriver.SendPostCommandAsync(EndPoint,
                JsonConvert.SerializeObject(request), ct);
            var response = JsonConvert.DeserializeObject<JsonBaseResponse<MetadataProducersInfoData>>(responseString);
            var metadataProducers = response.Data.Producers;
            // Without sample frames, the list from listProducers is returned as is, after a single
            // device request.
            if (includeSampleFrame == false)
            {
                return metadataProducers;
            }

            return await GetSupportedMetadataAsync(metadataProducers, ct);
        }

        /// <inheritdoc />
        public async Task SetAsync(MetadataProducer metadataProducer, CancellationToken ct = default)
        {
            await ThrowIfNotSupportedAsync(ct);

            // Only the given producer is wrapped in the list, so each call sends one producer
            // together with its channels and their Enabled flags.
            var request = new JsonBaseRequest<SetEnabledProducersData>(ApiVersion, "setEnabledProducers",
                new SetEnabledProducersData(new List<MetadataProducer> { metadataProducer }));

            var responseString = await apiDiscoveryService.DeviceDriver.SendPostCommandAsync(EndPoint,
                JsonConvert.SerializeObject(request), ct);
            var response = JsonConvert.DeserializeObject<JsonBaseResponse<object>>(responseString);
            // Errors reported by the device surface as an exception from ThrowOnError rather than
            // as a return value.
            response.ThrowOnError();
        }

        private async Task<List<MetadataProducer>> GetSupportedMetadataAsync(List<MetadataProducer> metadataProducers,
                                                                             CancellationToken ct = default)
        {
            // Repeats the discovery check ListAsync already made; with ApiDiscoveryService this
            // reuses the cached API list.
            await ThrowIfNotSupportedAsync(ct);

            var requestList = metadataProducers.Select(p => p.Name).ToList();

            var request = new JsonBaseRequest<GetSupportedMetadataRequestData>(ApiVersion, "getSupportedMetadata",
                new GetSupportedMetadataRequestData(requestList));
            var responseString = await apiDiscoveryService.DeviceDriver.SendPostCommandAsync(EndPoint,
                JsonConvert.SerializeObject(request), ct);

            var response = JsonConvert.DeserializeObject<JsonBaseResponse<MetadataProducersInfoData>>(responseString);

            var resultProducers = new List<MetadataProducer>();
            // The result keeps the order of the first list, not of this reply, and each producer
            // is rebuilt because its properties are read-only.
            foreach (var metadataProducer in metadataProducers)
            {
                // A producer missing from this reply gets a null sample frame: if listProducers
                // returned A and B but this reply holds only A, B keeps its name, nice name and
                // channels with SampleFrameXML null. Duplicate names resolve to the first match.
                var sampleFrame = response.Data.Producers.FirstOrDefault(p => p.Name == metadataProducer.Name)
                    ?.SampleFrameXML;
                resultProducers.Add(new MetadataProducer(metadataProducer.Name, metadataProducer.NiceName,
                    metadataProducer.VideoChannels, sampleFrame));
            }

            return resultProducers;
        }

        private async Task ThrowIfNotSupportedAsync(CancellationToken ct)
        {
            if (await IsSupportedAsync(ct) == false)
            {
                throw new System.NotImplementedException("API not supported on device");
            }
        }
    }
}
