/*
 * Video part of a live request. The constructor sets adaptive to true, and it is always included
 * in initSession.
 */
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Telvonex.BodyWornCamera.WebRTC.SignalingServer.WebSocket.JsonParsing.PeerToPeer.Send
{
	[Localizable(false)]
	[DataContract]
	internal class VideoReceive
	{
		[JsonConstructor]
		public VideoReceive()
		{
			Adaptive = true;
		}

		[DataMember(Name = "adaptive")]
		public bool Adaptive { get; set; }
	}
}
