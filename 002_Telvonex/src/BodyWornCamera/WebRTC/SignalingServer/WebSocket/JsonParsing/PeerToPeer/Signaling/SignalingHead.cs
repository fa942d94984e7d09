/*
 * Outer envelope used for acknowledgements. It is shaped like JsonBaseRequest but adds orgId,
 * which the constructor always sets to null. Authorization is "Bearer " plus the token, and data
 * holds the generic body.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace Telvonex.BodyWornCamera.WebRTC.SignalingServer.WebSocket.JsonParsing.PeerToPeer.Signaling
{
	internal class SignalingHead<T>
	{
		[JsonConstructor]
		public SignalingHead(string type, string targetId, string accessToken, string correlationId, T data = default)
		{
			Type = type;
			TargetId = targetId;
			Authorization = $"Bearer {accessToken}";
			OrgId = null;
			CorrelationId = correlationId;
			Data = data;
		}

		[JsonProperty("type")]
		public string Type { get; set; }

		[JsonProperty("targetId")]
		public string TargetId { get; set; }

		[JsonProperty("orgId")]
		public string OrgId { get; set; }

		[JsonProperty("authorization")]
		public string Authorization { get; set; }

		[JsonProperty("correlationId")]
		public string CorrelationId { get; set; }

		[JsonProperty("data")]
		public T Data { get; set; }
	}
}
