using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Telvonex.OptimizerCommon.Services.SpeakerManager.Pro.AampApiService.Json
{
    public class AudioSessionStatusDto
    {
        private static readonly IEnumerable<string> ValidStatuses = new List<string> { "notPlaying", "playing" };

        /// <summary>
        /// Creates a new instance of <see cref="AudioSessionStatusDto"/>.
        /// </summary>
        /// <param name="availableDevices">A list of speakers server know aboutand that are available.</param>
        /// <param name="id">The unique identifier of the audio session.</param>
        /// <param name="playbackStarted">The time when the playback of the audio started.</param>
        /// <param name="priority">Priority of the audio product being played.</param>
        /// <param name="status">
        /// Stream/Audio product playback status from the perspective of the server.
        /// It does not necessarily describe the actual playback status in a device.
        /// </param>
        /// <param name="type">Type of the audio session.</param>
        /// <param name="unavailableDevices">A list of devices the audio sesssion has requested, but are unavaliable.</param>
        [JsonConstructor]
        public AudioSessionStatusDto(
            List<string> availableDevices, string id, string playbackStarted,
            string priority, string status, string type, List<string> unavailableDevices)
        {
            AvailableDevices = availableDevices;
            Id = !string.IsNullOrEmpty(id) ? id : throw new ArgumentNullException(nameof(id), "ID cannot be null or empty.");
            PlaybackStarted = playbackStarted;
            Priority = priority;
            if (!ValidStatuses.Contains(status))
            {
                throw new ArgumentException($"Invalid Audio Session status: '{status}'");
            }
            Status = status;
            Type = type;
            UnavailableDevices = unavailableDevices;
        }

        [JsonProperty("availableDevices")]
        public List<string> AvailableDevices { get; }

        [JsonProperty("id")]
        public string Id { get; }

        [JsonProperty("playbackStarted")]
        public string PlaybackStarted { get; }

        [JsonProperty("prio")]
        public string Priority { get; }

        [JsonProperty("status")]
        public string Status { get; }

        [JsonProperty("type")]
        public string Type { get; }

        [JsonProperty("unavailableDevices")]
        public List<string> UnavailableDevices { get; }
    }
}
