/*
 * Audio part of a live request. It is built only when audio is enabled and always names the codec
 * "aac".
 */
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Telvonex.BodyWornCamera.WebRTC.SignalingServer.WebSocket.JsonParsing.PeerToPeer.Send
{
	[Localizable(false)]
	[DataContract]
	internal class AudioReceive
	{
		[JsonConstructor]
		public AudioReceive()
		{
			Codec = "aac";
		}

		[DataMember(Name = "codec")]
		public string Codec { get; set; }
	}
}
