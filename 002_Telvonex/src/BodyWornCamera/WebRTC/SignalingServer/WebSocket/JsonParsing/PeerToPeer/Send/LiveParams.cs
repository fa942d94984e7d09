/*
 * Parameters of an initSession request asking for a live stream. Type is "live" and adaptive video
 * is always included.
 */
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Telvonex.BodyWornCamera.WebRTC.SignalingServer.WebSocket.JsonParsing.PeerToPeer.Send
{
	[Localizable(false)]
	[DataContract]
	[SuppressMessage("ReSharper", "SA1202", Justification = "Has to match DataMember order for correct sending")]
	internal class LiveParams
	{
		[JsonConstructor]
		public LiveParams(bool enableAudio)
		{
			Type = "live";
			VideoReceive = new VideoReceive();
			// When enableAudio is false, AudioReceive stays null and no codec is requested.
			if (enableAudio)
			{
				AudioReceive = new AudioReceive();
			}
		}

		[DataMember(Name = "type")]
		public string Type { get; set;}

		[DataMember(Name = "videoReceive")]
		public VideoReceive VideoReceive { get; set; }

		[DataMember(Name = "audioReceive")]
		public AudioReceive AudioReceive { get; set; }
	}
}
