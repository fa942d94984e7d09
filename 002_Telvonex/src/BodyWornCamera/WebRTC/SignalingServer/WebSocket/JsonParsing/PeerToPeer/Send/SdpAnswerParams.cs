/*
 * Parameters of a setSdpAnswer request. Type is fixed to "answer" and sdp carries the session
 * description text passed in, with keys written in declaration order.
 */
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Telvonex.BodyWornCamera.WebRTC.SignalingServer.WebSocket.JsonParsing.PeerToPeer.Send
{
	[Localizable(false)]
	[DataContract]
	[SuppressMessage("ReSharper", "SA1202", Justification = "Has to match DataMember order for correct JSON transmission")]
	internal class SdpAnswerParams
	{
		[JsonConstructor]
		public SdpAnswerParams(string sdpData)
		{
			Type = "answer";
			Sdp = sdpData;
		}

		[DataMember(Name = "type")] // answer
		public string Type { get; set; }

		[DataMember(Name = "sdp")]
		public string Sdp { get; set; }
	}
}
