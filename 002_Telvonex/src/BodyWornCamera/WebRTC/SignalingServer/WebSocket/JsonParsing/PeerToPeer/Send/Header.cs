/*
 * Base class of outgoing messages. Type is required when serializing, and a missing correlation id
 * becomes an empty string rather than null.
 */
using Newtonsoft.Json;

namespace Telvonex.BodyWornCamera.WebRTC.SignalingServer.WebSocket.JsonParsing.PeerToPeer.Send
{
	internal class Header
	{
		protected Header(string type, string correlationId = null)
		{

			Type = type;
			CorrelationId = correlationId ?? string.Empty;
		}

		[JsonRequired]
		[JsonProperty("type")]
		public string Type { get; set; }

		[JsonProperty("correlationId")]
		public string CorrelationId { get; set; }
	}
}
