/*
 * Hello message whose type is fixed to "hello". A null id or correlation id becomes an empty
 * string.
 */
using Newtonsoft.Json;

namespace Telvonex.BodyWornCamera.WebRTC.SignalingServer.WebSocket.JsonParsing.PeerToPeer.Send
{
	internal class HelloMessage : Header
	{
		/// <summary>
		/// The JsonProperty names on the parameters let the incoming hello be deserialized through
		/// this constructor.
		/// </summary>
		public HelloMessage([JsonProperty("id")] string id = null, [JsonProperty("correlationId")] string correlationId = null)
			: base("hello", correlationId)
		{
			Id = id ?? string.Empty;
		}

		[JsonProperty("id")]
		public string Id { get; set; }
	}
}
