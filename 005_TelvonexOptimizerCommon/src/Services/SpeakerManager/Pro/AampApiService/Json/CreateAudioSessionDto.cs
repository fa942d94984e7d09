/*
 * Request body for creating an audio session, checked in its constructor so that no instance can
 * be built with another type or priority.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Telvonex.OptimizerCommon.Services.SpeakerManager.Pro.AampApiService.Json
{
    public class CreateAudioSessionDto
    {
        private const string WebsocketClientType = "WS";
        private static readonly IEnumerable<string> ValidPriorities = new List<string> { "LOW", "MEDIUM", "HIGH" };

        [JsonConstructor]
        public CreateAudioSessionDto(
            string type, string priority, List<string> targets,
            CodecDto codec = null, int? holdup = null)
        {
            // Only the exact, case-sensitive type "WS" is accepted; any other value, including
            // null, throws ArgumentException.
            if (type != WebsocketClientType) throw new ArgumentException("Invalid type: " + type);
            Type = type;
            // Priority must be exactly LOW, MEDIUM or HIGH; for example, "high" throws.
            if (!ValidPriorities.Contains(priority)) throw new ArgumentException("Invalid priority: " + priority);
            Priority = priority;
            // Null targets become an empty list, so "targets" is serialized as [] rather than
            // null.
            Targets = targets ?? new List<string>();
            Codec = codec;
            Holdup = holdup;
        }

        [JsonProperty("type")]
        public string Type { get; }

        [JsonProperty("prio")]
        public string Priority { get; }

        [JsonProperty("targets")]
        public List<string> Targets { get; }

        /// <summary>
        /// Codec and holdup are left out of the JSON when they are null.
        /// </summary>
        [JsonProperty("codec", NullValueHandling = NullValueHandling.Ignore)]
        public CodecDto Codec { get; }

        [JsonProperty("holdup", NullValueHandling = NullValueHandling.Ignore)]
        public int? Holdup { get; }
    }
}
