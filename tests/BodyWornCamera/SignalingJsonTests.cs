/*
 * Checks the JSON of peer-to-peer signaling. The first test builds outgoing messages with
 * PeerToPeerMessageCreator and reads them back as JObject to check field names, nesting and
 * values. The second test passes server messages as raw strings to ResponseHeaderParserService for
 * the top-level type and to SignalingTypeParserService for the kind of signaling message. It also
 * deserializes the error and initSession bodies with Json.NET.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Telvonex.BodyWornCamera.WebRTC;
using Telvonex.BodyWornCamera.WebRTC.SignalingServer.WebSocket.JsonParsing.PeerToPeer.Receive;
using Telvonex.BodyWornCamera.WebRTC.SignalingServer.WebSocket.JsonParsing.PeerToPeer.Send;
using Xunit;

namespace Telvonex.Tests.BodyWornCamera
{
    /// <summary>
    /// The messages of the peer-to-peer signaling with a camera, as the signaling server's
    /// websocket carries them.
    /// </summary>
    public class SignalingJsonTests
    {
        /// <summary>
        /// One log shared by the creator and both parsers.
        /// </summary>
        private static readonly WebRtcLog Log = new WebRtcLog("test");

        [Fact]
        public void RequestsCarryTheSignalingServersJsonNames()
        {
            // "cam1" becomes the targetId of every message this creator builds.
            var creator = new PeerToPeerMessageCreator("cam1", "session1", Log);

            var init = JObject.Parse(creator.CreateInitSession("token1", "session2"));
            Assert.Equal("initSession", (string)init["type"]);
            Assert.Equal("cam1", (string)init["targetId"]);
            // The bare token is sent with "Bearer " in front of it.
            Assert.Equal("Bearer token1", (string)init["authorization"]);
            // Generated by the creator, so only its presence is checked.
            Assert.False(string.IsNullOrEmpty((string)init["correlationId"]));
            Assert.Equal("1.0", (string)init["data"]["apiVersion"]);
            Assert.Equal("request", (string)init["data"]["type"]);
            Assert.Equal("initSession", (string)init["data"]["method"]);
            // Comes from the CreateInitSession argument, not from the "session1" given to the
            // constructor.
            Assert.Equal("session2", (string)init["data"]["sessionId"]);
            Assert.Equal("live", (string)init["data"]["params"]["type"]);
            Assert.True((bool)init["data"]["params"]["videoReceive"]["adaptive"]);
            Assert.Equal("aac", (string)init["data"]["params"]["audioReceive"]["codec"]);

            var answer = JObject.Parse(creator.CreateSdpAnswer("token1", "v=0"));
            Assert.Equal("signaling", (string)answer["type"]);
            Assert.Equal("setSdpAnswer", (string)answer["data"]["method"]);
            // Still "session2": later messages carry the session id set by the last
            // CreateInitSession.
            Assert.Equal("session2", (string)answer["data"]["sessionId"]);
            Assert.Equal("answer", (string)answer["data"]["params"]["type"]);
            Assert.Equal("v=0", (string)answer["data"]["params"]["sdp"]);

            // Arguments: token, candidate line, sdpMid, sdpMLineIndex and usernameFragment.
            var candidate = JObject.Parse(creator.CreateIceCandidate("token1", "candidate:1 1 udp 1 127.0.0.1 5000 typ host", "0", 1, "ufrag"));
            Assert.Equal("addIceCandidate", (string)candidate["data"]["method"]);
            Assert.Equal("0", (string)candidate["data"]["params"]["sdpMid"]);
            // sdpMLineIndex is written as a JSON number, while sdpMid stays a string.
            Assert.Equal(1, (int)candidate["data"]["params"]["sdpMLineIndex"]);
            Assert.Equal("ufrag", (string)candidate["data"]["params"]["usernameFragment"]);

            // Answers a server request: the correlation id, context and method come from that
            // request, and data.type is "response".
            var acknowledge = JObject.Parse(creator.CreateSignalAcknowledgeResponse("token1", "corr1", "ctx1", "setSdpOffer"));
            Assert.Equal("signaling", (string)acknowledge["type"]);
            Assert.Equal("corr1", (string)acknowledge["correlationId"]);
            Assert.Equal("response", (string)acknowledge["data"]["type"]);
            Assert.Equal("setSdpOffer", (string)acknowledge["data"]["method"]);
            Assert.Equal("ctx1", (string)acknowledge["data"]["context"]);
        }

        [Fact]
        public void ServerMessagesAreRecognisedAndRead()
        {
            var headers = new ResponseHeaderParserService();
            var signaling = new SignalingTypeParserService();

            // The code is a JSON string, and ErrorMessage keeps it as the string "1202".
            const string error = "{\"type\":\"error\",\"reason\":\"Too many clients\",\"code\":\"1202\",\"orgId\":\"org\",\"correlationId\":\"c1\"}";
            // The target id from the out parameter is not needed here, so it is discarded.
            Assert.Equal(MessageType.Error, headers.Parse(error, out _, Log));
            var errorMessage = JsonConvert.DeserializeObject<ErrorMessage>(error);
            Assert.Equal("1202", errorMessage.Code);
            Assert.Equal("Too many clients", errorMessage.Reason);

            const string init = "{\"type\":\"initSession\",\"targetId\":\"cam1\",\"correlationId\":\"c2\"," +
                "\"turnServers\":[{\"urls\":[\"turn://127.0.0.1:3478?transport=udp\"],\"username\":\"u\",\"password\":\"p\"}]," +
                "\"stunServers\":[{\"urls\":[\"stun://127.0.0.1:3478\"]}]}";
            // The out parameter gives the message's targetId.
            Assert.Equal(MessageType.InitSession, headers.Parse(init, out var targetId, Log));
            Assert.Equal("cam1", targetId);
            var session = JsonConvert.DeserializeObject<InitSessionResponse>(init);
            // TURN and STUN entries each deserialize into a list with a list of URLs.
            Assert.Equal("p", session.TurnServers[0].Password);
            Assert.Equal("stun://127.0.0.1:3478", session.StunServers[0].Urls[0]);

            const string offer = "{\"type\":\"signaling\",\"targetId\":\"cam1\",\"correlationId\":\"c3\",\"data\":{\"apiVersion\":\"1.0\"," +
                "\"type\":\"request\",\"method\":\"setSdpOffer\",\"sessionId\":\"s1\",\"context\":\"x\",\"params\":{\"type\":\"offer\",\"sdp\":\"v=0\"}}}";
            Assert.Equal(MessageType.Signaling, headers.Parse(offer, out _, Log));
            // A "request" is classified by its method: "setSdpOffer" gives SdpOffer.
            Assert.Equal(SignalingMessageType.SdpOffer, signaling.ParseType(offer, Log));
            // The same message with method "addIceCandidate" gives AddIceCandidate.
            Assert.Equal(SignalingMessageType.AddIceCandidate, signaling.ParseType(offer.Replace("setSdpOffer", "addIceCandidate"), Log));
            // Any "response" without an error object counts as an acknowledgement, whatever its
            // method.
            Assert.Equal(SignalingMessageType.AcknowledgeSentMessages, signaling.ParseType(offer.Replace("\"request\"", "\"response\""), Log));
            // A response carrying an "error" object gives Error, not AcknowledgeSentMessages.
            Assert.Equal(SignalingMessageType.Error, signaling.ParseType(
                "{\"type\":\"signaling\",\"data\":{\"type\":\"response\",\"error\":{\"code\":\"400\",\"message\":\"bad\"}}}", Log));
        }
    }
}
