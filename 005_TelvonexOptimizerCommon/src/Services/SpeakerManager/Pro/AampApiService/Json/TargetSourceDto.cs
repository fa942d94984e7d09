/*
 * Immutable JSON model of one source held in TargetDto.Sources; the constructor throws
 * ArgumentNullException for a null or empty id, while name may be null.
 */
using System;
using Newtonsoft.Json;

namespace Telvonex.OptimizerCommon.Services.SpeakerManager.Pro.AampApiService.Json
{
    public class TargetSourceDto
    {
        [JsonConstructor]
        public TargetSourceDto(string id, string name, bool enabled)
        {
            Id = !string.IsNullOrEmpty(id) ? id : throw new ArgumentNullException(nameof(id), "ID cannot be null or empty.");
            Name = name;
            Enabled = enabled;
        }

        [JsonProperty("id")]
        public string Id { get; }

        [JsonProperty("name")]
        public string Name { get; }

        [JsonProperty("enabled")]
        public bool Enabled { get; }
    }
}
