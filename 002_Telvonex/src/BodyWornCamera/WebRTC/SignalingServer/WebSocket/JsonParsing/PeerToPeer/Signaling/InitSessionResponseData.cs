/*
 * Inner body of an initSession reply. It echoes apiVersion, method, type, sessionId and context,
 * plus an id.
 */
using Newtonsoft.Json;

namespace Telvonex.BodyWornCamera.WebRTC.SignalingServer.WebSocket.JsonParsing.PeerToPeer.Signaling
{
	internal class InitSessionResponseData
	{
		[JsonProperty("apiVersion")]
		public string ApiVersion { get; set; }

		[JsonProperty("method")]
		public string Method { get; set; }

		[JsonProperty("type")]
		public string Type { get; set; }

		[JsonProperty("sessionId")]
		public string SessionId { get; set; }

		[JsonProperty("context")]
		public string Context { get; set; }

		[JsonProperty("id")]
		public string Id { get; set; }
	}
}
