/*
 * Incoming SDP offer: its type and session description text.
 */
using Newtonsoft.Json;

namespace Telvonex.BodyWornCamera.WebRTC.SignalingServer.WebSocket.JsonParsing.PeerToPeer.Signaling
{
	internal class SdpOfferParams
	{
		[JsonProperty("type")]
		public string Type { get; set; }

		[JsonProperty("sdp")]
		public string Sdp { get; set; }
	}
}
