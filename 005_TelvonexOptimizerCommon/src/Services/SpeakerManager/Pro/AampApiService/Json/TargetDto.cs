/*
 * Immutable JSON model of a target with an id, enabled flag, display name, status, type, child ids
 * and sources.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Telvonex.OptimizerCommon.Services.SpeakerManager.Pro.AampApiService.Json
{
    public class TargetDto
    {
        /// <summary>
        /// The enabled argument is named isEnabled, so the [JsonProperty("enabled")] on that
        /// parameter is what maps the JSON key to it.
        /// </summary>
        [JsonConstructor]
        public TargetDto(
            string id,
            [JsonProperty("enabled")] bool isEnabled,
            string niceName,
            string status,
            string type,
            List<string> children,
            List<TargetSourceDto> sources)
        {
            // A null or empty id throws ArgumentNullException.
            Id = !string.IsNullOrEmpty(id) ? id : throw new ArgumentNullException(nameof(id), "ID cannot be null or empty.");
            Enabled = isEnabled;
            NiceName = niceName;
            Status = status;
            Type = type;

            // Children is never null: it starts as an empty list and null input leaves it empty,
            // while Sources keeps whatever was passed, null included.
            if (children != null)
            {
                Children.AddRange(children);
            }

            Sources = sources;
        }

        [JsonProperty("id")]
        public string Id { get; }

        [JsonProperty("enabled")]
        public bool Enabled { get; }

        [JsonProperty("niceName")]
        public string NiceName { get; }

        [JsonProperty("status")]
        public string Status { get; }

        [JsonProperty("type")]
        public string Type { get; }

        [JsonProperty("children")] public List<string> Children { get; } = new List<string>();

        [JsonProperty("sources")]
        public List<TargetSourceDto> Sources { get; }
    }
}
