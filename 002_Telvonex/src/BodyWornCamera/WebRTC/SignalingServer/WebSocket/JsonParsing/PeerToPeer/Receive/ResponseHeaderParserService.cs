/*
 * Classifies an incoming signaling message by its header type and returns the target id along with
 * it. InitSession and Signaling carry the message's targetId, while Hello and Error return an
 * empty string. Unlisted types are logged and reported as Unknown but keep their targetId. A
 * header that cannot be converted to ResponseHeader is logged and reported as Unknown with an
 * empty target. Malformed JSON raises JsonReaderException, which goes back to the caller.
 */
using System;
using Telvonex.BodyWornCamera.WebRTC.SignalingServer.WebSocket.EventCloudData;
using Telvonex.BodyWornCamera.WebRTC.SignalingServer.WebSocket.JsonParsing.PeerToPeer.Send;
using Newtonsoft.Json;

namespace Telvonex.BodyWornCamera.WebRTC.SignalingServer.WebSocket.JsonParsing.PeerToPeer.Receive
{
	internal class ResponseHeaderParserService : IResponseHeaderParserService
	{
		public MessageType Parse(string messageString, out string targetId, WebRtcLog webRtcLog)
		{
			try
			{
				// Each branch reads the header again to get TargetId, so a message is deserialized
				// up to three times.
				switch (JsonConvert.DeserializeObject<ResponseHeader>(messageString).Type)
				{
					case Type.InitSession:
						targetId = JsonConvert.DeserializeObject<ResponseHeader>(messageString).TargetId;
						return MessageType.InitSession;

					case Type.Hello:
						var value = JsonConvert.DeserializeObject<HelloMessage>(messageString);
						targetId = string.Empty;
						return MessageType.Hello;

					case Type.Error:
						targetId = string.Empty;
						return MessageType.Error;

					case Type.Signaling:
						targetId = JsonConvert.DeserializeObject<ResponseHeader>(messageString).TargetId;
						return MessageType.Signaling;

					default:
						webRtcLog.Debug($"Unknown message type {JsonConvert.DeserializeObject<ResponseHeader>(messageString).Type}");
						targetId = JsonConvert.DeserializeObject<ResponseHeader>(messageString).TargetId;
						return MessageType.Unknown;
				}
			}
			catch (JsonSerializationException e)
			{
				webRtcLog.Debug($"Unknown message type {e.Message}");
				targetId = string.Empty;
				return MessageType.Unknown;
			}
			catch (JsonReaderException e) { throw e; }
		}
	}
}
