/*
 * Reply to initSession naming the target, org and correlation id, together with the STUN and TURN
 * server lists needed to build a peer connection.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Telvonex.BodyWornCamera.WebRTC.SignalingServer.WebSocket.JsonParsing.PeerToPeer.Receive
{
	internal class InitSessionResponse
	{
		[JsonProperty("type")]
		public string Type { get; set; }

		[JsonProperty("targetId")]
		public string TargetId { get; set; }

		[JsonProperty("orgId")]
		public string OrgId { get; set; }

		[JsonProperty("correlationId")]
		public string CorrelationId { get; set; }

		[JsonProperty("turnServers")]
		public List<TurnServers> TurnServers { get; set; }

		[JsonProperty("stunServers")]
		public List<StunServers> StunServers { get; set; }
	}

	/// <summary>
	/// Each STUN entry holds a list of URLs, so one entry can name several addresses.
	/// </summary>
	public class StunServers
	{
		[JsonProperty("urls")]
		public List<string> Urls { get; set; }
	}

	/// <summary>
	/// TURN entries add the username and password used with their URLs.
	/// </summary>
	public class TurnServers
	{
		[JsonProperty("urls")]
		public List<string> Urls { get; set; }

		[JsonProperty("username")]
		public string Username { get; set; }

		[JsonProperty("password")]
		public string Password { get; set; }

	}
}
