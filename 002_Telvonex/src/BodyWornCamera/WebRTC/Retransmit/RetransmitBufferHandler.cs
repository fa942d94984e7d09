/*
 * Receives incoming video RTP packets and turns RTX retransmissions back into their original
 * packets. Every sequence number goes to RetransmitHandler, which sends NACKs and key frame
 * requests. Packets then pass through RTPRetransmitBuffer, and whatever the buffer releases is fed
 * in order to RtpVideoFramer. Each completed H.264 frame is raised through OnVideoFrame.
 * previousSeqNumber, firstRtpPacket and sequenceNumbersInFrame carry state between calls, so the
 * handler can count dropped packets and check that a key frame came from consecutive packets.
 */
using Telvonex.BodyWornCamera.WebRTC.Retransmit.Events;
using Telvonex.BodyWornCamera.WebRTC.RTCP.Nack;
using Telvonex.BodyWornCamera.WebRTC.Tools;
using Telvonex.BodyWornCamera.WebRTC.WebRTCClientHandler;
using SIPSorcery.Net;
using System;
using System.Collections.Generic;
using System.Linq;
using static SIPSorcery.net.RTP.MediaStream;

namespace Telvonex.BodyWornCamera.WebRTC.Retransmit
{
    public class RetransmitBufferHandler
    {
        /// <summary>
        /// This is the largest frame, in bytes, that RtpVideoFramer may build (1 MiB).
        /// </summary>
        private const int MaxReconstructedVideoFrameSize = 1048576;
        private readonly H264Depacketiser h264Depacketizer = new H264Depacketiser();
        private readonly RtpVideoFramer rtpVideoFramer;
        private readonly WebRtcLog webRtcLog;
        private readonly Stats.SessionStatistics statistics;
        private ushort previousSeqNumber;
        /// <summary>
        /// Stays true until the buffer releases its first packet, and until then every call sends a
        /// PLI.
        /// </summary>
        private bool firstRtpPacket = true;
        private RTPRetransmitBuffer rTPPacketBuffer;
        private RetransmitHandler retransmitHandler;
        /// <summary>
        /// Holds the sequence numbers fed to the framer since the last completed frame.
        /// </summary>
        private List<ushort> sequenceNumbersInFrame;

        public RetransmitBufferHandler(RTCPeerConnection peer, WebRtcLog webRtcLog, Stats.SessionStatistics statistics)
        {
            this.webRtcLog = webRtcLog;
            this.statistics = statistics;
            this.retransmitHandler = new RetransmitHandler(peer, webRtcLog);
            this.rTPPacketBuffer = new RTPRetransmitBuffer(webRtcLog);
            this.rtpVideoFramer = new SIPSorcery.Net.RtpVideoFramer(SIPSorceryMedia.Abstractions.VideoCodecsEnum.H264,
                MaxReconstructedVideoFrameSize);
            this.firstRtpPacket = true;
            this.sequenceNumbersInFrame = new List<ushort>();
        }

        public virtual event VideoFrameEventHandler OnVideoFrame;

        /// <summary>
        /// Returns the high-loss flag from RetransmitHandler.Track. The payload type numbers come
        /// from SDP strings that are parsed on every call, so a non-numeric value throws
        /// FormatException.
        /// </summary>
        public bool AddRTPPackage(RTCPeerConnection peer, RTPPacket newRtpPacket, WebRTCClientHandler.SDPData sdpInfo)
        {
            bool update = false;
            // Restore RTP packet
            if (newRtpPacket.Header.PayloadType == Int32.Parse(sdpInfo.RetransmitChannel))
            {
                if (newRtpPacket.Header.SequenceNumber == 0)
                {
                    this.webRtcLog.Debug("Incorrect data in seq 0 just return");
                    return false;
                }

                // At least two bytes are needed because RecreateRtpPackage reads the original
                // sequence number from them.
                if (newRtpPacket.Payload == null || newRtpPacket.Payload.Length < 2)
                {
                    this.webRtcLog.Debug("Retransmit payload too short just return");
                    return false;
                }

                var rtxPacket = this.RecreateRtpPackage(newRtpPacket, sdpInfo);
                // Tracking uses the restored original number, so a retransmission closes the gap
                // it was requested for.
                update = retransmitHandler.Track(rtxPacket.Header.SequenceNumber, true);
                rTPPacketBuffer.AddRTPPacket(rtxPacket);
            }
            else
            {
                update = retransmitHandler.Track(newRtpPacket.Header.SequenceNumber, false);
                rTPPacketBuffer.AddRTPPacket(newRtpPacket);
            }

            if (this.firstRtpPacket)
            {
                RequestKeyFrame(peer);
                this.webRtcLog.Debug("Request new key frame");
            }

            // Drains every packet the buffer is ready to release, and the loop ends when
            // GetRtpPacket returns null.
            var rTPPacket = rTPPacketBuffer.GetRtpPacket();
            while (rTPPacket != null)
            {
                // A released number other than previous+1 is logged and counted as dropped, using
                // RTPHelper.SeqDiff from the expected number.
                if (!this.firstRtpPacket && rTPPacket.Header.SequenceNumber != (ushort)(this.previousSeqNumber + 1))
                {
                    var droppedPackages = RTPHelper.SeqDiff(rTPPacket.Header.SequenceNumber, (ushort)(this.previousSeqNumber + 1));
                    this.statistics.DroppedPackage(droppedPackages);
                    this.webRtcLog.Debug($"Wrong order received {rTPPacket.Header.SequenceNumber} " +
                        $"expected {this.previousSeqNumber + 1} diff {droppedPackages}");
                }

                this.firstRtpPacket = false;
                // A non-null result is treated as a completed frame. Every packet is recorded for
                // the contiguity check, whether or not it completes a frame.
                var videoRTPPacket = rtpVideoFramer.GotRtpPacket(rTPPacket);
                sequenceNumbersInFrame.Add(rTPPacket.Header.SequenceNumber);

                if (videoRTPPacket != null)
                {
                    h264Depacketizer.ProcessRTPPayload(rTPPacket.Payload, rTPPacket.Header.SequenceNumber,
                        rTPPacket.Header.Timestamp, rTPPacket.Header.MarkerBit, out bool isKeyFrame);

                    // Pairs each number with the next one. Because ushort subtraction wraps, the
                    // sequence 65534, 65535, 0 still gives diffs of 1, so only a real gap requests
                    // a new key frame; the frame is raised either way.
                    if (NalUnits.IsKeyFrame(videoRTPPacket))
                    {
                        // Check that the incoming packages sequence numbers is a non-breaking asc numbered sequence
                        if (!sequenceNumbersInFrame.Zip(sequenceNumbersInFrame.Skip(1),
                            (a, b) => (ushort)(b - a)).All(diff => diff == 1))
                        {
                            this.webRtcLog.Debug("Incomplete I frame request new");
                            this.RequestKeyFrame(peer);
                        }
                    }

                    OnVideoFrame?.Invoke(this, new VideoFrameEventArgs(rTPPacket.Header.Timestamp,
                        NalUnits.IsKeyFrame(videoRTPPacket), 1, videoRTPPacket));
                    // Cleared after each frame so that the next check covers only that frame's
                    // packets.
                    sequenceNumbersInFrame.Clear();
                }

                this.previousSeqNumber = rTPPacket.Header.SequenceNumber;
                rTPPacket = rTPPacketBuffer.GetRtpPacket();
            }

            return update;
        }

        /// <summary>
        /// An RTX payload starts with the original sequence number in big-endian order; for
        /// example, bytes 0x01 0x2C restore sequence 300. The SSRC, timestamp, receive time and
        /// marker are copied, and the payload type is set to the SDP video channel.
        /// </summary>
        private RTPPacket RecreateRtpPackage(RTPPacket rtpPkt, SDPData sdpInfo)
        {
            ushort rtxSequenceNumber = (ushort)((rtpPkt.Payload[0] << 8) | rtpPkt.Payload[1]); // the correct sequence number is the first two bytes in the payload.
            byte[] rtxPayload = rtpPkt.Payload.Skip(2).ToArray(); // remove the first two bytes.

            // The payload in a retransmited package needs to be restored back with correct values.
            RTPPacket rtxPacket = new RTPPacket(rtxPayload.Length);
            rtxPacket.Header.PayloadType = Int32.Parse(sdpInfo.VideoChannel);
            rtxPacket.Header.SyncSource = rtpPkt.Header.SyncSource;
            rtxPacket.Header.Timestamp = rtpPkt.Header.Timestamp;
            rtxPacket.Header.ReceivedTime = rtpPkt.Header.ReceivedTime;
            rtxPacket.Header.SequenceNumber = rtxSequenceNumber;
            rtxPacket.Header.MarkerBit = rtpPkt.Header.MarkerBit;

            Buffer.BlockCopy(rtxPayload, 0, rtxPacket.Payload, 0, rtxPayload.Length);

            return rtxPacket;
        }

        /// <summary>
        /// Sends a Picture Loss Indication from the local video SSRC to the remote one.
        /// </summary>
        private void RequestKeyFrame(RTCPeerConnection peer)
        {
            var pkt = new RTCPFeedback(peer.VideoStream.LocalTrack.Ssrc, peer.VideoStream.RemoteTrack.Ssrc,
                PSFBFeedbackTypesEnum.PLI);
            peer.SendRtcpFeedback(SDPMediaTypesEnum.video, pkt);
        }
    }
}
