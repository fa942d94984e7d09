/*
 * Data of an incoming signaling message. Method and Type are nullable, so missing keys stay null
 * instead of taking an enum value. Error is filled when the reply reports a failure.
 */
using Newtonsoft.Json;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Telvonex.BodyWornCamera.WebRTC.SignalingServer.WebSocket.JsonParsing.PeerToPeer.Signaling
{
	[Localizable(false)]
	[DataContract]
	internal class SignalingData
	{
		[JsonConstructor]
		public SignalingData()
		{

		}

		[JsonProperty("method")]
		public SignalDataMethod? Method { get; set; }

		[JsonProperty("type")]
		public SignalDataType? Type { get; set; }

		[JsonProperty("error")]
		public SignalingError Error { get; set; }
	}
}
