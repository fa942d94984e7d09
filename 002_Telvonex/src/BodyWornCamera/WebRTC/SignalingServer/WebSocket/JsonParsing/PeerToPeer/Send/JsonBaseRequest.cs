/*
 * Outer envelope of outgoing requests: type, targetId, authorization, correlationId and data.
 * Authorization is built as "Bearer " plus the token, so token "abc" gives "Bearer abc".
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Telvonex.BodyWornCamera.WebRTC.SignalingServer.WebSocket.JsonParsing.PeerToPeer.Send
{
	[DataContract]
	internal class JsonBaseRequest<T>
	{
		[JsonConstructor]
		public JsonBaseRequest(string type, string targetId, string accessToken, string correlationId, T data = default)
		{
			Type = type;
			TargetId = targetId;
			Authorization = $"Bearer {accessToken}";
			CorrelationId = correlationId;
			Data = data;
		}

		[DataMember(Name = "type")]
		public string Type { get; set; }

		[DataMember(Name = "targetId")]
		public string TargetId { get; set; }

		/// <summary>
		/// JsonProperty also opts this member into DataContract serialization, just as DataMember
		/// does for the others.
		/// </summary>
		[JsonProperty("authorization")]
		public string Authorization { get; set; }

		[DataMember(Name = "correlationId")]
		public string CorrelationId { get; set; }

		[DataMember(Name = "data")]
		public T Data { get; set; }
	}
}
