/*
 * Holds the retransmission state for one missing sequence number. DateTime.MinValue in both
 * timestamps means no NACK has been sent yet, and MissingPacketTracker checks for this so it can
 * send new gaps first.
 */
using System;

namespace Telvonex.BodyWornCamera.WebRTC.Retransmit
{
    public class MissingPacketData
    {
        public MissingPacketData(ushort seq)
        {
            this.SeqNr = seq;
            this.LastRetransmitted = DateTime.MinValue;
            this.FirstRetransmitted = DateTime.MinValue;
            this.NumberOfTries = 0;
        }

        public ushort SeqNr { get; }

        public DateTime LastRetransmitted { get; set; }

        public DateTime FirstRetransmitted { get; set; }

        public int NumberOfTries { get; set; }
    }
}
