/*
 * Holds one packet's TWCC record. Gap entries created by RTCPTwcc carry DateTime.MinValue as their
 * receive time.
 */
using System;

namespace Telvonex.BodyWornCamera.WebRTC.RTCP.TWCC
{
    internal class TWCCData
    {
        public TWCCData(DateTime receiveTime, PacketStatus status, uint sequenceNumber)
        {
            this.ReceiveTime = receiveTime;
            this.Status = status;
            this.SequenceNumber = sequenceNumber;
        }

        public DateTime ReceiveTime { get; set; }

        /// <summary>
        /// This is settable because UpdateData rewrites it to LargeDelta.
        /// </summary>
        public PacketStatus Status { get; set; }

        public uint SequenceNumber { get; set; }
    }
}
