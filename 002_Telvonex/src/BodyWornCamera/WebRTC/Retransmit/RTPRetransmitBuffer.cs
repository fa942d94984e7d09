using System;
using System.Collections.Generic;
using System.Linq;
using SIPSorcery.Net;
using Telvonex.BodyWornCamera.WebRTC.Tools;

namespace Telvonex.BodyWornCamera.WebRTC.Retransmit
{
    /// <summary>
    /// Puts video RTP packets back in sequence order. A missing packet holds back the ones after it
    /// until it is retransmitted; when it has not come within the retransmit give-up time (or the
    /// buffer is full) the buffer moves on to the next packet it has.
    /// </summary>
    public class RTPRetransmitBuffer
    {
        private const int GiveUpMs = 600;
        private const int MaxBufferedPackets = 1000;

        private readonly WebRtcLog webRtcLog;
        private readonly Dictionary<ushort, RTPPacket> packets = new Dictionary<ushort, RTPPacket>();
        private ushort? nextSequenceNumber;
        private DateTime waitingSince = DateTime.MinValue;

        public RTPRetransmitBuffer(WebRtcLog webRtcLog)
        {
            this.webRtcLog = webRtcLog;
        }

        public void AddRTPPacket(RTPPacket packet)
        {
            var sequenceNumber = packet.Header.SequenceNumber;
            if (nextSequenceNumber.HasValue && RTPHelper.IsSeqLess(sequenceNumber, nextSequenceNumber.Value))
            {
                // Already handed on, or given up on: a late duplicate.
                return;
            }

            if (!nextSequenceNumber.HasValue)
            {
                nextSequenceNumber = sequenceNumber;
            }

            packets[sequenceNumber] = packet;
        }

        /// <summary>
        /// The next packet in sequence order, or null while it is missing.
        /// </summary>
        public RTPPacket GetRtpPacket()
        {
            if (!nextSequenceNumber.HasValue || packets.Count == 0)
            {
                return null;
            }

            if (!packets.ContainsKey(nextSequenceNumber.Value))
            {
                if (waitingSince == DateTime.MinValue)
                {
                    waitingSince = DateTime.UtcNow;
                }

                if ((DateTime.UtcNow - waitingSince).TotalMilliseconds < GiveUpMs && packets.Count < MaxBufferedPackets)
                {
                    return null;
                }

                var expected = nextSequenceNumber.Value;
                nextSequenceNumber = packets.Keys.OrderBy(seq => RTPHelper.SeqDiff(seq, expected)).First();
                webRtcLog.Debug($"Gave up waiting for packet {expected}, continue at {nextSequenceNumber}");
            }

            var packet = packets[nextSequenceNumber.Value];
            packets.Remove(nextSequenceNumber.Value);
            nextSequenceNumber = (ushort)(nextSequenceNumber.Value + 1);
            waitingSince = DateTime.MinValue;
            return packet;
        }
    }
}
