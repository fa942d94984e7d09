/*
 * Reads only the type and targetId of an incoming message, so it can be routed before full
 * parsing.
 */
using Newtonsoft.Json;

namespace Telvonex.BodyWornCamera.WebRTC.SignalingServer.WebSocket.JsonParsing.PeerToPeer.Receive
{
	internal class ResponseHeader
	{
		[JsonProperty("type")]
		public Type Type { get; set; }
		[JsonProperty("targetId")]
		public string TargetId { get; set; }
	}
}
