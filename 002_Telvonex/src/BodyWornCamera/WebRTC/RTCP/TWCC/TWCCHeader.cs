using Telvonex.BodyWornCamera.WebRTC.Tools;
using System;
using System.Collections.Generic;

namespace Telvonex.BodyWornCamera.WebRTC.RTCP.TWCC
{
    internal class TWCCHeader
    {
        public static List<byte> TWCCHead(ushort baseSeq, ushort packetStatusCount, uint referenceTime, byte feedbackPacketCount)
        {
            return new List<byte>
            {
                (byte)((baseSeq >> 8) & 0xFF),  // Base Sequence Number (High Byte)
                (byte)(baseSeq & 0xFF),         // Base Sequence Number (Low Byte)

                (byte)((packetStatusCount >> 8) & 0xFF), // Packet Status Count (High Byte)
                (byte)(packetStatusCount & 0xFF),       // Packet Status Count (Low Byte)

                (byte)((referenceTime >> 16) & 0xFF),     // Reference Time (64-ms intervals)
                (byte)((referenceTime >> 8) & 0xFF),      // Reference Time (16-bit)
                (byte)(referenceTime & 0xFF),             // Reference Time (8-bit)

                feedbackPacketCount         // Feedback Packet Count
            };
        }
    }
}
