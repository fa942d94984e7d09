/*
 * Inner body of an acknowledgement. ApiVersion is fixed at "1.0", and type, session, method and
 * context are taken from the caller. Data is an empty object, so it serializes as {}.
 */
using Newtonsoft.Json;

namespace Telvonex.BodyWornCamera.WebRTC.SignalingServer.WebSocket.JsonParsing.PeerToPeer.Signaling
{
	internal class ResponseData
	{
		[JsonConstructor]
		public ResponseData(string type, string sessionId, string method, string context)
		{
			ApiVersion = "1.0";
			Type = type;
			SessionId = sessionId;
			Method = method;
			Context = context;
			Data = new object();
		}

		[JsonProperty("apiVersion")]
		public string ApiVersion { get; set; }

		[JsonProperty("type")]
		public string Type { get; set; }

		[JsonProperty("sessionId")]
		public string SessionId { get; set; }

		[JsonProperty("method")]
		public string Method { get; set; }

		[JsonProperty("context")]
		public string Context { get; set; }

		[JsonProperty("data")]
		public object Data { get; set; }
	}
}
