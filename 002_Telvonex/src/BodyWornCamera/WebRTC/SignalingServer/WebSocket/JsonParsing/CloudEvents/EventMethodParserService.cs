using Newtonsoft.Json;
using Telvonex.BodyWornCamera.WebRTC.SignalingServer.WebSocket.JsonParsing.CloudEvents.Receive;

namespace Telvonex.BodyWornCamera.WebRTC.SignalingServer.WebSocket.JsonParsing.CloudEvents
{
    /// <summary>
    /// Reads the method of an event data stream message (configure reply or notification).
    /// </summary>
    internal class EventMethodParserService : IEventMethodParserService
    {
        public EventMethod Parse(string messageString)
        {
            return JsonConvert.DeserializeObject<MethodHeader>(messageString)?.Method ?? EventMethod.Unknown;
        }

        private class MethodHeader
        {
            [JsonProperty("method")]
            public EventMethod Method { get; set; } = EventMethod.Unknown;
        }
    }
}
