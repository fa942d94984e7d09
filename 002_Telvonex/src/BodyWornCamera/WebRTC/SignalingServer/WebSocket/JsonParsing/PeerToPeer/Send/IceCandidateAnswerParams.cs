/*
 * Parameters of an outgoing addIceCandidate request: one candidate with its media id, m-line index
 * and username fragment. The DataContract attribute makes the serializer use the DataMember names
 * as keys, written in declaration order.
 */
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Telvonex.BodyWornCamera.WebRTC.SignalingServer.WebSocket.JsonParsing.PeerToPeer.Send
{
	[Localizable(false)]
	[DataContract]
	internal class IceCandidateAnswerParams
	{
		[JsonConstructor]
		public IceCandidateAnswerParams(string candidate, string sdpMid, int sdpMLineIndex, string usernameFragment)
		{
			Candidate = candidate;
			SdpMid = sdpMid;
			SdpMLineIndex = sdpMLineIndex;
			UsernameFragment = usernameFragment;
		}

		[DataMember(Name = "candidate")]
		public string Candidate { get; set; }

		[DataMember(Name = "sdpMid")]
		public string SdpMid { get; set; }

		[DataMember(Name = "sdpMLineIndex")]
		public int SdpMLineIndex{ get; set; }

		[DataMember(Name = "usernameFragment")]
		public string UsernameFragment { get; set; }
	}
}
