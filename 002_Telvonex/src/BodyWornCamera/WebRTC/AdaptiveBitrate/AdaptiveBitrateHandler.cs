/*
 * Records when each video RTP packet arrives and, every 100 ms, turns the collected arrivals into
 * a TWCC feedback packet sent back on the peer's video stream. Track is the only entry point.
 * ExtendSequenceNumber turns 16-bit RTP numbers into the 32-bit keys of the batch, and
 * SendFeedback hands the batch to RTCPTwcc and sends the result. The batch dictionary, the batch
 * start time, the newest extended number and the feedback counter are kept between calls.
 */
using System;
using System.Collections.Generic;
using SIPSorcery.Net;
using Telvonex.BodyWornCamera.WebRTC.RTCP.TWCC;
using Telvonex.BodyWornCamera.WebRTC.Stats;

namespace Telvonex.BodyWornCamera.WebRTC.AdaptiveBitrate
{
    /// <summary>
    /// Tells the camera how the video packets arrive, so it can adapt its bitrate: the arrival of
    /// each packet is recorded, and every feedback interval a transport-wide congestion control
    /// (TWCC) feedback packet with the packets' statuses and arrival deltas is sent back.
    /// </summary>
    public class AdaptiveBitrateHandler
    {
        private static readonly TimeSpan FeedbackInterval = TimeSpan.FromMilliseconds(100);

        private readonly RTCPeerConnection peer;
        private readonly WebRtcLog webRtcLog;
        private readonly RTCPTwcc rtcpTwcc;
        /// <summary>
        /// Sorted so that the first key is the lowest extended sequence number of the batch, which
        /// SendFeedback uses as the base number.
        /// </summary>
        private SortedDictionary<uint, TWCCData> packetStatuses = new SortedDictionary<uint, TWCCData>();
        /// <summary>
        /// DateTime.MinValue means no batch is open; the next tracked packet opens one with its own
        /// arrival time.
        /// </summary>
        private DateTime referenceTime = DateTime.MinValue;
        /// <summary>
        /// Null until the first packet; afterwards the newest extended number seen, the anchor for
        /// extending later numbers.
        /// </summary>
        private uint? lastExtendedSequenceNumber;
        /// <summary>
        /// Goes into each feedback packet and is then incremented; as a byte in the default
        /// unchecked context it wraps from 255 to 0.
        /// </summary>
        private byte feedbackPacketCount;
        /// <summary>
        /// Only used to log when the reported loss state changes.
        /// </summary>
        private bool highPacketLoss;

        public AdaptiveBitrateHandler(RTCPeerConnection peer, WebRtcLog webRtcLog, SessionStatistics statistics)
        {
            this.peer = peer;
            this.webRtcLog = webRtcLog;
            rtcpTwcc = new RTCPTwcc(webRtcLog, statistics);
        }

        public void Track(RTPPacket rtpPacket, DateTime receivedTime, bool highPacketLoss)
        {
            // Logs on a change only, not for every packet.
            if (highPacketLoss != this.highPacketLoss)
            {
                webRtcLog.Debug($"High packet loss {highPacketLoss}");
                this.highPacketLoss = highPacketLoss;
            }

            var sequenceNumber = ExtendSequenceNumber(rtpPacket.Header.SequenceNumber);
            if (referenceTime == DateTime.MinValue)
            {
                referenceTime = receivedTime;
            }

            // A duplicate sequence number keeps its first arrival time.
            if (!packetStatuses.ContainsKey(sequenceNumber))
            {
                packetStatuses.Add(sequenceNumber, new TWCCData(receivedTime, PacketStatus.SmallDelta, sequenceNumber));
            }

            // Example: a batch opened at t=0 ms with packets at 40 and 99 ms sends nothing; a
            // packet at 100 ms is added first and then the batch of three is sent.
            if (receivedTime - referenceTime >= FeedbackInterval)
            {
                SendFeedback();
                // Reset after SendFeedback, because the feedback is built with the batch's start
                // time.
                referenceTime = DateTime.MinValue;
            }
        }

        private uint ExtendSequenceNumber(ushort sequenceNumber)
        {
            if (!lastExtendedSequenceNumber.HasValue)
            {
                lastExtendedSequenceNumber = sequenceNumber;
                return sequenceNumber;
            }

            // The extension only advances from the newest number seen, never from an older
            // packet's number.
            var last = lastExtendedSequenceNumber.Value;
            // Adds SeqDiff of the new 16-bit number against the low 16 bits of the newest extended
            // number. The long cast keeps the sum signed before the uint cast.
            var extended = (uint)((long)last + Tools.RTPHelper.SeqDiff(sequenceNumber, (ushort)last));
            // An older packet that arrives late gets its extended number but leaves the anchor
            // unchanged.
            if (Tools.RTPHelper.IsSeqGreater(sequenceNumber, (ushort)last))
            {
                lastExtendedSequenceNumber = extended;
            }

            return extended;
        }

        private void SendFeedback()
        {
            // The batch is swapped out before the checks, so it is dropped even when no feedback
            // can be sent.
            var statuses = packetStatuses;
            packetStatuses = new SortedDictionary<uint, TWCCData>();
            // Both track SSRCs are needed for the feedback header, so nothing is sent until the
            // local and remote video tracks exist.
            if (statuses.Count == 0 || peer.VideoStream.LocalTrack == null || peer.VideoStream.RemoteTrack == null)
            {
                return;
            }

            // The first key of the sorted dictionary is the lowest sequence number of the batch.
            uint baseSequenceNumber = 0;
            foreach (var key in statuses.Keys)
            {
                baseSequenceNumber = key;
                break;
            }

            // The counter is passed with its old value and incremented afterwards.
            var feedback = rtcpTwcc.GenerateTwccData(peer.VideoStream.LocalTrack.Ssrc, peer.VideoStream.RemoteTrack.Ssrc,
                baseSequenceNumber, referenceTime, feedbackPacketCount++, statuses);
            peer.SendRtcpRaw(SDPMediaTypesEnum.video, feedback);
        }
    }
}
