/*
 * Error reply from the signaling server. Each property maps to a camelCase JSON key and holds
 * plain strings, including code.
 */
using Newtonsoft.Json;

namespace Telvonex.BodyWornCamera.WebRTC.SignalingServer.WebSocket.JsonParsing.PeerToPeer.Receive
{
	internal class ErrorMessage
	{
		[JsonProperty("type")]
		public string Type { get; set; }

		[JsonProperty("reason")]
		public string Reason { get; set; }

		[JsonProperty("code")]
		public string Code { get; set; }

        [JsonProperty("orgId")]
        public string OrgId { get; set; }

        [JsonProperty("correlationId")]
        public string CorrelationId { get; set; }
    }
}
