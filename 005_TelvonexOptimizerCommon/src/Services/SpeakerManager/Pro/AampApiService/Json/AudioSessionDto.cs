/*
 * Holds one audio session as read from the API's JSON; Newtonsoft builds it through the marked
 * constructor, and its get-only properties then never change. The constructor requires id and type
 * and turns a missing target list into an empty one, while every other field may be null.
 * AampApiService parses session replies into this type and uses Type to pick a streaming client.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Telvonex.OptimizerCommon.Services.SpeakerManager.Pro.AampApiService.Json
{
    public class AudioSessionDto
    {
        [JsonConstructor]
        public AudioSessionDto(
            string id,
            string type,
            string customId,
            string customText,
            string priority,
            List<string> targets, 
            string visualProfileEnabled, 
            long? visualProfileId,
            CodecDto codec,
            int? holdup,
            DeviceWithSourceDto duplexDevice)
        {
            // A null or empty id throws ArgumentNullException, so deserializing a reply that lacks
            // "id" fails instead of returning a partial object.
            Id = !string.IsNullOrEmpty(id) ? id : throw new ArgumentNullException(nameof(id), @"ID cannot be null or empty.");
            // Type is required because CreateAudioStreamingClient switches on it.
            Type = !string.IsNullOrEmpty(type) ? type :
                throw new ArgumentNullException(nameof(type), @"Type cannot be null or empty.");
            CustomId = customId;
            CustomText = customText;
            Priority = priority;
            // A missing or null "targets" value becomes an empty list, so Targets is never null.
            Targets = targets ?? new List<string>();
            VisualProfileEnabled = visualProfileEnabled;
            VisualProfileId = visualProfileId;
            Codec = codec;
            Holdup = holdup;
            DuplexDevice = duplexDevice;
        }

        [JsonProperty("id")]
        public string Id { get; }

        [JsonProperty("type")]
        public string Type { get; }

        [JsonProperty("customId")]
        public string CustomId { get; }

        [JsonProperty("customText")]
        public string CustomText { get; }

        /// <summary>
        /// The JSON field is named "prio" although the property is Priority.
        /// </summary>
        [JsonProperty("prio")]
        public string Priority { get; }

        [JsonProperty("targets")]
        public List<string> Targets { get; }

        [JsonProperty("visualProfileEnabled")]
        public string VisualProfileEnabled { get; }

        [JsonProperty("visualProfileId")]
        public long? VisualProfileId { get; }

        [JsonProperty("codec")]
        public CodecDto Codec { get; }

        [JsonProperty("holdup")]
        public int? Holdup { get; }

        [JsonProperty("duplexDevice")]
        public DeviceWithSourceDto DuplexDevice { get; }
    }
}
