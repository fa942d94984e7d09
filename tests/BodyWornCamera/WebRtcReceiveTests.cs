/*
 * Drives WebRTCClient with a SIPSorcery peer connection that plays the camera. ConnectCamera
 * performs the SDP exchange and collects the camera's incoming RTCP feedback. The tests then send
 * hand-built RTP packets with chosen sequence numbers and RTCP sender reports. They check the NACK
 * and PLI feedback the client sends back, and the reassembled frames and their UTC times in the
 * video and audio buffers. Take waits up to five seconds for one matching feedback item and throws
 * away the rest. The last test exercises SessionStatistics on its own.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using SIPSorcery.Net;
using SIPSorceryMedia.Abstractions;
using Telvonex.BodyWornCamera.WebRTC;
using Telvonex.BodyWornCamera.WebRTC.Retransmit;
using Telvonex.BodyWornCamera.WebRTC.RTPBuffer;
using Telvonex.BodyWornCamera.WebRTC.SignalingServer.WebSocket.JsonParsing.PeerToPeer.Receive;
using Telvonex.BodyWornCamera.WebRTC.Stats;
using Telvonex.BodyWornCamera.WebRTC.WebRTCClientHandler;
using Xunit;

namespace Telvonex.Tests.BodyWornCamera
{
    /// <summary>
    /// A camera peer sends H.264 and AAC over loopback RTP to the live-session client, as in a
    /// WebRTC session after the SDP exchange.
    /// </summary>
    public class WebRtcReceiveTests
    {
        /// <summary>
        /// The video, RTX and audio payload types passed to SendRtpRaw; the first and last match
        /// the camera's track formats.
        /// </summary>
        private const int VideoPayloadType = 96;
        private const int RtxPayloadType = 97;
        private const int AudioPayloadType = 98;
        /// <summary>
        /// Used as the NTP time of every sender report; the expected frame times are offsets from
        /// it.
        /// </summary>
        private static readonly DateTime SenderReportTime = new DateTime(2024, 5, 1, 12, 0, 0, DateTimeKind.Utc);

        /// <summary>The camera's side of the SDP exchange; its RTCP feedback goes to feedback.</summary>
        private static RTCPeerConnection ConnectCamera(WebRTCClient client, RTCPeerConnection receiver, BlockingCollection<RTCPFeedback> feedback)
        {
            var camera = new RTCPeerConnection(new RTCConfiguration(), 0);
            // Only reports that carry feedback, such as NACK or PLI, are collected.
            camera.OnReceiveReport += (ep, media, report) =>
            {
                if (report.Feedback != null)
                {
                    feedback.Add(report.Feedback);
                }
            };
            // 90 kHz clock: RTP timestamps below count 90000 per second.
            camera.addTrack(new MediaStreamTrack(new VideoFormat(VideoCodecsEnum.H264, VideoPayloadType, 90000, "packetization-mode=1"), MediaStreamStatusEnum.SendOnly));
            // 48 kHz, 2 channels, AAC-hbr; the audio frame's channel count of 2 comes from here.
            camera.addTrack(new MediaStreamTrack(new AudioFormat(AudioPayloadType, "MPEG4-GENERIC", 48000, 2, "mode=AAC-hbr"), MediaStreamStatusEnum.SendOnly));
            var offer = camera.createOffer(null);
            camera.setLocalDescription(offer);
            // The client answers the camera's offer for receiver and receives the parsed offer
            // before the camera applies the answer, so both sides agree before any RTP is sent.
            var answer = client.GetSDPResponse(receiver, offer.sdp);
            client.SetDSPData(SDPDataTool.ParseSdpOffer(offer.sdp));
            camera.setRemoteDescription(new RTCSessionDescriptionInit { type = RTCSdpType.answer, sdp = answer });
            return camera;
        }

        [Fact]
        public void GapIsNackedAndRetransmittedFrameReachesTheBuffersWithUtcTimes()
        {
            var log = new WebRtcLog("test");
            // FeedEnabled, so frames reach GetRTPData.
            var video = new VideoRTPMediaFrameBuffer(100) { FeedEnabled = true };
            var audio = new AudioRTPMediaFrameBuffer(100) { FeedEnabled = true };
            // Each buffer gets a session before the client starts using it.
            video.NewSession(CancellationToken.None, "camera1", log);
            audio.NewSession(CancellationToken.None, "camera1", log);
            var client = new WebRTCClient(video, audio, log, new SessionStatistics(string.Empty, TimeSpan.FromMinutes(5), log));
            var receiver = client.CreatePeerConnection(new List<TurnServers>(), new List<StunServers>());

            var feedback = new BlockingCollection<RTCPFeedback>();
            var camera = ConnectCamera(client, receiver, feedback);

            try
            {
                // A key frame: SPS, PPS and an IDR slice in three FU-A fragments; the middle one is lost.
                var sps = new byte[] { 0x67, 0x42, 0x00, 0x1f };
                var pps = new byte[] { 0x68, 0xce, 0x3c, 0x80 };
                // The slice payload bytes 1 to 30, split into three fragments of 10 bytes.
                var idr = Enumerable.Range(0, 30).Select(i => (byte)(i + 1)).ToArray();
                // The second header byte sets the FU start bit (0x85), neither bit (0x05), or the
                // end bit (0x45), over NAL type 5. The first byte 0x7c gives the reassembled NAL
                // header 0x65: its upper bits with type 5.
                var fragments = new[]
                {
                    new byte[] { 0x7c, 0x85 }.Concat(idr.Take(10)).ToArray(),
                    new byte[] { 0x7c, 0x05 }.Concat(idr.Skip(10).Take(10)).ToArray(),
                    new byte[] { 0x7c, 0x45 }.Concat(idr.Skip(20)).ToArray(),
                };
                // Every packet of the frame shares this timestamp, which is 10 s at 90 kHz.
                const uint frameTime = 900000;
                // Arguments: payload, RTP timestamp, marker bit, payload type and sequence number;
                // sequence 4 is never sent.
                camera.SendRtpRaw(SDPMediaTypesEnum.video, sps, frameTime, 0, VideoPayloadType, 1);
                camera.SendRtpRaw(SDPMediaTypesEnum.video, pps, frameTime, 0, VideoPayloadType, 2);
                camera.SendRtpRaw(SDPMediaTypesEnum.video, fragments[0], frameTime, 0, VideoPayloadType, 3);
                // The marker bit on sequence 5 ends the frame, with number 4 still missing.
                camera.SendRtpRaw(SDPMediaTypesEnum.video, fragments[2], frameTime, 1, VideoPayloadType, 5);

                var nack = Take(feedback, f => f.Header.PacketType == RTCPReportTypesEnum.RTPFB && f.Header.FeedbackMessageType == RTCPFeedbackTypesEnum.NACK);
                // PID is the missing number 4; a BLP of 0 means no further packets after it are
                // missing.
                Assert.Equal(4, nack.PID);
                Assert.Equal(0, nack.BLP);
                Assert.Equal(camera.VideoStream.LocalTrack.Ssrc, nack.MediaSSRC);

                // The retransmission carries the original sequence number in front of the payload.
                camera.SendRtpRaw(SDPMediaTypesEnum.video, new byte[] { 0x00, 0x04 }.Concat(fragments[1]).ToArray(), frameTime, 0, RtxPayloadType, 1);
                // Maps RTP time frameTime - 9000 to SenderReportTime. 9000 ticks at 90 kHz is 100
                // ms, so the frame's time is SenderReportTime + 100 ms.
                camera.SendRtcpReport(SDPMediaTypesEnum.video, new RTCPCompoundPacket(
                    new RTCPSenderReport(camera.VideoStream.LocalTrack.Ssrc, ToNtp(SenderReportTime), frameTime - 9000, 5, 100)));

                var frame = video.GetRTPData(5000);
                Assert.NotNull(frame);
                Assert.Equal(RTPFrameDataType.RTPFrame, frame.Type);
                Assert.True(frame.IsSyncFrame);
                var startCode = new byte[] { 0, 0, 0, 1 };
                // Annex B output: a 4-byte start code before SPS, PPS and the reassembled slice,
                // whose header byte is 0x65.
                var expected = startCode.Concat(sps).Concat(startCode).Concat(pps).Concat(startCode).Concat(new byte[] { 0x65 }).Concat(idr).ToArray();
                Assert.Equal(expected, frame.PayloadData);
                // Allows 1 ms for rounding in the timestamp conversion.
                Assert.Equal(SenderReportTime.AddMilliseconds(100), frame.UtcTime, TimeSpan.FromMilliseconds(1));

                // The same key frame with three-byte start codes is a key frame too.
                var shortStartCode = new byte[] { 0, 0, 1 };
                Assert.True(NalUnits.IsKeyFrame(shortStartCode.Concat(sps).Concat(shortStartCode).Concat(pps).Concat(shortStartCode).Concat(new byte[] { 0x65 }).Concat(idr).ToArray()));

                // AAC with its AU header section (16 bits of AU headers).
                var aac = new byte[] { 0x21, 0x10, 0x05, 0x50 };
                // AU headers length 0x0010 = 16 bits, so one header; 0x0020 shifted right by 3
                // gives size 4, the length of aac. Timestamp 48000 is one second at 48 kHz.
                camera.SendRtpRaw(SDPMediaTypesEnum.audio, new byte[] { 0x00, 0x10, 0x00, 0x20 }.Concat(aac).ToArray(), 48000, 1, AudioPayloadType, 1);
                camera.SendRtcpReport(SDPMediaTypesEnum.audio, new RTCPCompoundPacket(
                    new RTCPSenderReport(camera.AudioStream.LocalTrack.Ssrc, ToNtp(SenderReportTime), 0, 1, 8)));

                var audioFrame = audio.GetRTPData(5000);
                Assert.NotNull(audioFrame);
                // The AU header section is stripped, leaving only the 4 AAC bytes.
                Assert.Equal(aac, audioFrame.PayloadData);
                Assert.Equal(2, audioFrame.ChannelCount);
                Assert.Equal(SenderReportTime.AddSeconds(1), audioFrame.UtcTime, TimeSpan.FromMilliseconds(1));
            }
            finally
            {
                // Closes the client and both peers even when an assertion fails.
                client.Close();
                receiver.close();
                camera.close();
            }
        }

        [Fact]
        public void KeyFrameWhosePacketsCrossTheSequenceNumberWrapDoesNotRequestANewKeyFrame()
        {
            var log = new WebRtcLog("test");
            // These buffers are neither fed nor given a session; this test checks only feedback.
            var client = new WebRTCClient(new VideoRTPMediaFrameBuffer(100), new AudioRTPMediaFrameBuffer(100), log, new SessionStatistics(string.Empty, TimeSpan.FromMinutes(5), log));
            var receiver = client.CreatePeerConnection(new List<TurnServers>(), new List<StunServers>());

            var feedback = new BlockingCollection<RTCPFeedback>();
            var camera = ConnectCamera(client, receiver, feedback);

            try
            {
                // SPS and PPS numbered 65534 and 65535, then an IDR slice in two FU-A fragments numbered
                // 0 and 1. Number 0 is lost and resent, since the client drops RTP packets numbered 0.
                const uint frameTime = 900000;
                var idrStart = new byte[] { 0x7c, 0x85, 0x88, 0x84, 0x21, 0x10, 0x32, 0x54, 0x76, 0x98, 0xba, 0xdc };
                // Counted inside the predicate, because Take discards every item that does not
                // match.
                var keyFrameRequests = 0;
                // Counts PLIs as a side effect while looking for the next NACK.
                Func<RTCPFeedback, bool> nackAfterCountingKeyFrameRequests = f =>
                {
                    if (f.Header.PacketType == RTCPReportTypesEnum.PSFB && f.Header.PayloadFeedbackMessageType == PSFBFeedbackTypesEnum.PLI)
                    {
                        keyFrameRequests++;
                    }

                    return f.Header.PacketType == RTCPReportTypesEnum.RTPFB && f.Header.FeedbackMessageType == RTCPFeedbackTypesEnum.NACK;
                };
                // The numbers wrap from 65535 to 0, so 0 directly follows 65535.
                camera.SendRtpRaw(SDPMediaTypesEnum.video, new byte[] { 0x67, 0x42, 0x00, 0x1f }, frameTime, 0, VideoPayloadType, 65534);
                camera.SendRtpRaw(SDPMediaTypesEnum.video, new byte[] { 0x68, 0xce, 0x3c, 0x80 }, frameTime, 0, VideoPayloadType, 65535);
                // The end fragment with the marker bit comes as number 1, leaving 0 missing.
                camera.SendRtpRaw(SDPMediaTypesEnum.video, new byte[] { 0x7c, 0x45, 0xfe, 0xed, 0xca, 0xfe, 0x01, 0x23 }, frameTime, 1, VideoPayloadType, 1);
                // A one-packet gap across the wrap: the NACK asks for 0 rather than treating the
                // wrap as a large jump.
                Assert.Equal(0, Take(feedback, nackAfterCountingKeyFrameRequests).PID);
                // Original sequence number 0 goes in front of the start fragment.
                camera.SendRtpRaw(SDPMediaTypesEnum.video, new byte[] { 0x00, 0x00 }.Concat(idrStart).ToArray(), frameTime, 0, RtxPayloadType, 1);

                // The next frame skips number 2; its NACK comes after any key frame request for the key frame.
                camera.SendRtpRaw(SDPMediaTypesEnum.video, new byte[] { 0x41, 0x9a, 0x02, 0x04 }, frameTime + 3000, 1, VideoPayloadType, 3);
                // Waiting for this NACK also drains any PLI sent before it into the count.
                Assert.Equal(2, Take(feedback, nackAfterCountingKeyFrameRequests).PID);

                // Only the request made when the first packet arrived.
                Assert.Equal(1, keyFrameRequests);
            }
            finally
            {
                client.Close();
                receiver.close();
                camera.close();
            }
        }

        [Fact]
        public void ConnectionWithoutAMatchingRemoteCandidateIsUnknownAndTheBitrateCountsOnlyTheConnectedTime()
        {
            var statistics = new SessionStatistics(string.Empty, TimeSpan.FromMinutes(5), new WebRtcLog("test"));

            // No remote ICE candidate has been added, so none matches the used endpoint.
            statistics.SetConnectionType(IPAddress.Loopback, 5000);
            // Reported as the string "Unknown".
            Assert.Equal("Unknown", statistics.GetStats().ConnectionType);

            // 128000 bytes received while connected.
            statistics.ReceivedPackageSize(128000);
            Thread.Sleep(1000);
            // Time after this call is not counted as connected.
            statistics.Disconnected();
            Thread.Sleep(1000);

            // 128000 bytes in one connected second is 1000 kbps; the disconnected second does not count.
            Assert.InRange(statistics.GetStats().AvgBitrateKbps, 700, 1000);
        }

        /// <summary>
        /// One five-second deadline covers the whole search, not each item. Items that do not match
        /// are consumed and lost, and a TimeoutException is thrown when the deadline passes.
        /// </summary>
        private static RTCPFeedback Take(BlockingCollection<RTCPFeedback> feedback, Func<RTCPFeedback, bool> match)
        {
            var timeout = DateTime.UtcNow.AddSeconds(5);
            // The remaining time is clamped at zero because TryTake throws on a negative timeout.
            while (feedback.TryTake(out var item, timeout - DateTime.UtcNow > TimeSpan.Zero ? timeout - DateTime.UtcNow : TimeSpan.Zero))
            {
                if (match(item))
                {
                    return item;
                }
            }

            throw new TimeoutException("No such RTCP feedback arrived");
        }

        private static ulong ToNtp(DateTime utc)
        {
            // Whole seconds since 1900; the cast drops any fraction.
            var seconds = (ulong)(utc - new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
            // Seconds go in the upper 32 bits and the fraction is left at zero, which is exact for
            // SenderReportTime.
            return seconds << 32;
        }
    }
}
