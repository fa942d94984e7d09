/*
 * Builds the JSON strings sent to one target during signaling: hello, initSession, SDP answer, ICE
 * candidate and acknowledgement. The target is fixed at construction. The session id is set in the
 * constructor and replaced by CreateInitSession, and every later request or acknowledgement
 * carries whichever value was set last. Each request gets a new GUID correlation id and a new GUID
 * context. Serialization errors are logged and rethrown.
 */
using System;
using Telvonex.BodyWornCamera.WebRTC.SignalingServer.WebSocket.JsonParsing.PeerToPeer.Send;
using Telvonex.BodyWornCamera.WebRTC.SignalingServer.WebSocket.JsonParsing.PeerToPeer.Signaling;
using Newtonsoft.Json;

namespace Telvonex.BodyWornCamera.WebRTC.SignalingServer.WebSocket.JsonParsing.PeerToPeer.Send
{
	internal class PeerToPeerMessageCreator
	{
		private readonly WebRtcLog webRtcLog;
		private readonly string target;
		/// <summary>
		/// The generated GUID is always replaced in the constructor, so the id in use comes from
		/// the constructor or from CreateInitSession.
		/// </summary>
		private string sessionId = Guid.NewGuid().ToString();

		public PeerToPeerMessageCreator(string target, string sessionId, WebRtcLog webRtcLog)
		{
			this.webRtcLog = webRtcLog;
			this.target = target ?? throw new ArgumentNullException(nameof(target));
			this.sessionId = sessionId ?? throw new ArgumentNullException(nameof(sessionId));
		}

		public string CreateHelloMessage()
		{
			var message = new HelloMessage(Guid.NewGuid().ToString(), Guid.NewGuid().ToString());

			return SerializeObject(message);
		}

		public string CreateInitSession(string token, string sessionId)
		{
			this.sessionId = sessionId;
			// Stores the new session id before building the request, so the initSession itself and
			// all later messages carry it. Audio is always requested here.
			return CreateRequest("initSession", "initSession", token, new LiveParams(true));
		}

		public string CreateSdpAnswer(string token, string sdpData)
		{
			return CreateRequest("signaling", "setSdpAnswer", token, new SdpAnswerParams(sdpData));
		}

		public string CreateIceCandidate(string token, string candidate, string sdpMid, int sdpMLineIndex, string usernameFragment)
		{
			var filledObject = new IceCandidateAnswerParams(
				candidate: candidate,
				sdpMid: sdpMid,
				sdpMLineIndex: sdpMLineIndex,
				usernameFragment: usernameFragment
			);

			return CreateRequest("signaling", "addIceCandidate", token, filledObject);
		}

		/// <summary>
		/// Echoes the caller's correlation id, context and method so the server can match the
		/// acknowledgement to its request. This is the only method that checks the token, and a
		/// null or empty token throws.
		/// </summary>
		public string CreateSignalAcknowledgeResponse(string token, string correlationId, string context, string method)
		{
			ValidateToken(token);
			var responseData = new ResponseData("response", sessionId, method, context);
			var signalingObject = new SignalingHead<ResponseData>("signaling", target, token, correlationId, responseData);
			return SerializeObject(signalingObject);
		}

		private string CreateRequest<T>(string action, string method, string token, T data)
		{
			// Uses two separate GUIDs: one for the envelope's correlationId and one for the inner
			// context.
			var p = new JsonBaseRequest<SetRequestData<T>>(action, target, token, Guid.NewGuid().ToString(), new SetRequestData<T>("request", method, sessionId, Guid.NewGuid().ToString(), data));
			return SerializeObject(p);
		}
		private string SerializeObject(object obj)
		{
			try
			{
				return JsonConvert.SerializeObject(obj);
			}
			catch (JsonSerializationException ex)
			{
				webRtcLog.Error($"Serialization failed: {ex.Message}");
				throw;
			}
		}

		private void ValidateToken(string token)
		{
			if (string.IsNullOrEmpty(token))
			{
				throw new ArgumentNullException(nameof(token), "Token cannot be null or empty.");
			}
		}
	}
}
