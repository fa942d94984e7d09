/*
 * Immutable session id, bearer id and bearer name taken from a StreamStarted event and kept until
 * StreamStopped.
 */
namespace Telvonex.BodyWornCamera.WebRTC.SignalingServer.WebSocket.EventCloudData
{
	internal class SessionData
	{
		public SessionData(string sessionId, string bearerId, string bearerName)
		{
			SessionId = sessionId;
			BearerId = bearerId;
			BearerName = bearerName;
		}

		public string SessionId { get; }

		public string BearerId { get; }

		public string BearerName { get; }
	}
}
