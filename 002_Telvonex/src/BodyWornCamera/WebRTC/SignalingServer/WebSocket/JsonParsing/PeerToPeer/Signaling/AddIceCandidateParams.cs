/*
 * Incoming ICE candidate data: the candidate string, m-line index, media id and username fragment.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace Telvonex.BodyWornCamera.WebRTC.SignalingServer.WebSocket.JsonParsing.PeerToPeer.Signaling
{
	internal class AddIceCandidateParams
	{
		[JsonProperty("candidate")]
		public string Candidate { get; set; }

		[JsonProperty("sdpMLineIndex")]
		public int SdpMLineIndex { get; set; }

		[JsonProperty("sdpMid")]
		public string SdpMid { get; set; }

		[DataMember(Name = "usernameFragment")]
		public string UsernameFragment { get; set; }
	}
}
