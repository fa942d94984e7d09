// Stand-in for the body-worn system's signaling server: the camera behind it, a WebRTC peer that sends its sample over RTP (through the SIPSorcery stand-in).
using System;
using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;
using SIPSorcery.Net;
using SIPSorceryMedia.Abstractions;

namespace SignalingServerStandIn
{
    /// <summary>
    /// One live session of a camera: on initSession it offers its H.264 and AAC tracks, exchanges
    /// ICE candidates and, once it has the viewer's answer, sends the sample's key frame and AAC
    /// frame every half second (each with an RTCP sender report) until the session closes.
    /// </summary>
    internal sealed class CameraPeer : IDisposable
    {
        public const int VideoPayloadType = 96;
        public const int AudioPayloadType = 98;
        private const int FrameMilliseconds = 500;

        private readonly RTCPeerConnection peer = new RTCPeerConnection(new RTCConfiguration(), 0);
        private readonly WebSocketConnection socket;
        private readonly string targetId;
        private readonly DateTime mediaTime;
        private string sessionId;
        private Timer sender;
        private int frames;

        public CameraPeer(WebSocketConnection socket, string targetId, DateTime mediaTime)
        {
            this.socket = socket;
            this.targetId = targetId;
            this.mediaTime = mediaTime;
            peer.addTrack(new MediaStreamTrack(new VideoFormat(VideoCodecsEnum.H264, VideoPayloadType, 90000, "packetization-mode=1"), MediaStreamStatusEnum.SendOnly));
            peer.addTrack(new MediaStreamTrack(new AudioFormat(AudioPayloadType, "MPEG4-GENERIC", 48000, 2, "mode=AAC-hbr"), MediaStreamStatusEnum.SendOnly));
            peer.onicecandidate += candidate => Signal("addIceCandidate", new JObject
            {
                ["candidate"] = candidate.candidate,
                ["sdpMid"] = candidate.sdpMid,
                ["sdpMLineIndex"] = candidate.sdpMLineIndex,
                ["usernameFragment"] = candidate.usernameFragment
            });
        }

        public void InitSession(JObject request)
        {
            sessionId = (string)request["data"]?["sessionId"];
            socket.Send(new JObject { ["type"] = "initSession", ["targetId"] = targetId, ["correlationId"] = request["correlationId"], ["turnServers"] = new JArray(), ["stunServers"] = new JArray() });
            var offer = peer.createOffer(null);
            Signal("setSdpOffer", new JObject { ["type"] = "offer", ["sdp"] = offer.sdp });
            peer.setLocalDescription(offer);
        }

        public void SetAnswer(string sdp)
        {
            peer.setRemoteDescription(new RTCSessionDescriptionInit { type = RTCSdpType.answer, sdp = sdp });
            sender = new Timer(_ => SendFrame(), null, 0, FrameMilliseconds);
        }

        public void AddIceCandidate(JObject parameters)
        {
            peer.addIceCandidate(new RTCIceCandidateInit
            {
                candidate = (string)parameters["candidate"],
                sdpMid = (string)parameters["sdpMid"],
                sdpMLineIndex = (ushort)((int?)parameters["sdpMLineIndex"] ?? 0),
                usernameFragment = (string)parameters["usernameFragment"]
            });
        }

        public void Dispose()
        {
            sender?.Dispose();
            peer.close();
        }

        private void Signal(string method, JObject parameters)
        {
            socket.Send(new JObject
            {
                ["type"] = "signaling",
                ["targetId"] = targetId,
                ["correlationId"] = Guid.NewGuid().ToString(),
                ["data"] = new JObject
                {
                    ["apiVersion"] = "1.0",
                    ["type"] = "request",
                    ["method"] = method,
                    ["sessionId"] = sessionId,
                    ["context"] = "camera",
                    ["params"] = parameters
                }
            });
        }

        /// <summary>The sample's key frame (SPS, PPS, IDR) and AAC frame, the next half second on.</summary>
        private void SendFrame()
        {
            var n = (uint)(Interlocked.Increment(ref frames) - 1);
            var time = mediaTime.AddMilliseconds(n * FrameMilliseconds);
            var videoTime = 900000 + n * 90 * FrameMilliseconds;
            var audioTime = 48000 + n * 48 * FrameMilliseconds;
            try
            {
                peer.SendRtpRaw(SDPMediaTypesEnum.video, MediaSample.Sps, videoTime, 0, VideoPayloadType);
                peer.SendRtpRaw(SDPMediaTypesEnum.video, MediaSample.Pps, videoTime, 0, VideoPayloadType);
                peer.SendRtpRaw(SDPMediaTypesEnum.video, MediaSample.Idr, videoTime, 1, VideoPayloadType);
                // The sender reports' octet counts stay fixed (100 for video, 8 for audio) while
                // their packet counts grow with n, where RFC 3550 has the octet count total every
                // payload octet sent since the start.
                peer.SendRtcpReport(SDPMediaTypesEnum.video, new RTCPCompoundPacket(new RTCPSenderReport(peer.VideoStream.LocalTrack.Ssrc, ToNtp(time), videoTime, 3 * (n + 1), 100)));
                // MPEG4-GENERIC (AAC-hbr): a 16-bit AU-headers length, then one AU header (size << 3).
                var auHeader = new byte[] { 0x00, 0x10, (byte)(MediaSample.Aac.Length >> 5), (byte)(MediaSample.Aac.Length << 3) };
                peer.SendRtpRaw(SDPMediaTypesEnum.audio, auHeader.Concat(MediaSample.Aac).ToArray(), audioTime, 1, AudioPayloadType);
                peer.SendRtcpReport(SDPMediaTypesEnum.audio, new RTCPCompoundPacket(new RTCPSenderReport(peer.AudioStream.LocalTrack.Ssrc, ToNtp(time), audioTime, n + 1, 8)));
            }
            catch (ObjectDisposedException)
            {
            }
            catch (System.Net.Sockets.SocketException)
            {
            }
        }

        private static ulong ToNtp(DateTime utc)
        {
            var ticks = (utc - new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc)).Ticks;
            var seconds = (ulong)(ticks / TimeSpan.TicksPerSecond);
            var fraction = (ulong)((ticks % TimeSpan.TicksPerSecond) * (1L << 32) / TimeSpan.TicksPerSecond);
            return (seconds << 32) | fraction;
        }
    }

    /// <summary>The camera's sample: one H.264 key frame (SPS, PPS, IDR slice) and one raw AAC frame.</summary>
    public static class MediaSample
    {
        public static readonly byte[] Sps = { 0x67, 0x42, 0x00, 0x1f };
        public static readonly byte[] Pps = { 0x68, 0xce, 0x3c, 0x80 };
        public static readonly byte[] Idr = { 0x65, 1, 2, 3, 4, 5, 6, 7, 8 };
        public static readonly byte[] Aac = { 0x21, 0x10, 0x05, 0x50 };
    }
}
