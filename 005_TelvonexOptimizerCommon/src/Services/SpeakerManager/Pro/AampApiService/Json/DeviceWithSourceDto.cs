/*
 * Immutable JSON pair of a device id and its source id; the constructor rejects a null or empty id
 * with ArgumentNullException, while the source id may be null.
 */
using System;
using Newtonsoft.Json;

namespace Telvonex.OptimizerCommon.Services.SpeakerManager.Pro.AampApiService.Json
{
    public class DeviceWithSourceDto
    {
        [JsonConstructor]
        public DeviceWithSourceDto(string id, string sourceId)
        {
            Id = !string.IsNullOrEmpty(id) ? id : throw new ArgumentNullException(nameof(id), "ID cannot be null or empty.");
            SourceId = sourceId;
        }

        [JsonProperty("id")]
        public string Id { get; }

        [JsonProperty("sourceId")]
        public string SourceId { get; }
    }
}
