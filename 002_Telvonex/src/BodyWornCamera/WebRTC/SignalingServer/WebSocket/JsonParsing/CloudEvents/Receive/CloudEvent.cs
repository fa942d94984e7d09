using System;
using Newtonsoft.Json;

namespace Telvonex.BodyWornCamera.WebRTC.SignalingServer.WebSocket.JsonParsing.CloudEvents.Receive
{
    /// <summary>
    /// An event of the camera system in CloudEvents form: who sent it (source), which camera it
    /// is about (subject), its type, and the live-stream data.
    /// </summary>
    public class CloudEvent
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("source")]
        public string Source { get; set; }

        [JsonProperty("subject")]
        public string Subject { get; set; }

        [JsonProperty("type")]
        public EventType ObjectType { get; set; }

        [JsonProperty("data")]
        public CloudEventData Data { get; set; }
    }

    public class CloudEventData
    {
        [JsonProperty("sessionId")]
        public string SessionId { get; set; }

        [JsonProperty("bearerId")]
        public string BearerId { get; set; }

        [JsonProperty("bearerName")]
        public string BearerName { get; set; }

        [JsonProperty("time")]
        public DateTime Time { get; set; }

        [JsonProperty("latitude")]
        public double Latitude { get; set; }

        [JsonProperty("longitude")]
        public double Longitude { get; set; }
    }
}
