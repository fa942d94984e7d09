/*
 * Inner body of every outgoing request: apiVersion is fixed at "1.0", followed by type, method,
 * sessionId, context and params. For example, CreateSdpAnswer produces type "request", method
 * "setSdpAnswer", the current session id, a new GUID context and SdpAnswerParams. Keys are written
 * in declaration order.
 */
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Telvonex.BodyWornCamera.WebRTC.SignalingServer.WebSocket.JsonParsing.PeerToPeer.Send
{
	[Localizable(false)]
	[DataContract]
	[SuppressMessage("ReSharper", "SA1202", Justification = "Has to match DataMember order for correct serialization")]
	internal class SetRequestData<T>
	{
		[JsonConstructor]
		public SetRequestData(string type, string method, string sessionId, string context, T param = default)
		{
			ApiVersion = "1.0";
			Type = type;
			Method = method;
			SessionId = sessionId;
			Context = context;
			Params = param;
		}

		[DataMember(Name = "apiVersion")]
		public string ApiVersion { get; set; }

		[DataMember(Name = "type")]
		public string Type { get; set; }

		[DataMember(Name = "method")]
		public string Method { get; set; }

		[DataMember(Name = "sessionId")]
		public string SessionId { get; set; }

		[DataMember(Name = "context")]
		public string Context { get; set; }

		[DataMember(Name = "params")]
		public T Params { get; set; }
	}
}
