using Newtonsoft.Json;

namespace Telvonex.BodyWornCamera.WebRTC.SignalingServer.WebSocket.JsonParsing.PeerToPeer.Signaling
{
	/// <summary>
	/// Top-level shape of an incoming signaling message. Deserializing throws when the type key is
	/// missing, because it is JsonRequired.
	/// </summary>
	internal class SignalingType
	{
		[JsonRequired]
		[JsonProperty("type")]
		public string Type { get; set; }

		[JsonProperty("correlationId")]
		public string CorrelationId { get; set; }

		[JsonProperty("data")]
		public SignalingData Data { get; set; }
	}
}
