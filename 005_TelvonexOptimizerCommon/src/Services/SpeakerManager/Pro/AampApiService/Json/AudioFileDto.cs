/*
 * Immutable Json.NET model of an audio file entry, filled through its [JsonConstructor] with id,
 * name, path, library and an optional length.
 */
using Newtonsoft.Json;

namespace Telvonex.OptimizerCommon.Services.SpeakerManager.Pro.AampApiService.Json
{
    public class AudioFileDto
    {
        [JsonConstructor]
        public AudioFileDto(string id, string name, string path, string library, double? lengthSec)
        {
            Id = id;
            Name = name;
            Path = path;
            Library = library;
            LengthSec = lengthSec;
        }

        [JsonProperty("id")]
        public string Id { get; }

        [JsonProperty("name")]
        public string Name { get; }

        [JsonProperty("path")]
        public string Path { get; }

        [JsonProperty("library")]
        public string Library { get; }

        /// <summary>
        /// The JSON key is "length", and the value is left out of the serialized output when it is
        /// null.
        /// </summary>
        [JsonProperty("length", NullValueHandling = NullValueHandling.Ignore)]
        public double? LengthSec { get; }
    }
}
