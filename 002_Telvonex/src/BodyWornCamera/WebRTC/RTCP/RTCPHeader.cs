using System;
using System.Buffers.Binary;
using System.Collections.Generic;

namespace Telvonex.BodyWornCamera.WebRTC.RTCP
{
    // https://tools.ietf.org/html/rfc4585
    //
    //  0                   1                   2                   3
    //  0 1 2 3 4 5 6 7 8 9 0 1 2 3 4 5 6 7 8 9 0 1 2 3 4 5 6 7 8 9 0 1
    // +---------------+---------------+---------------+---------------+
    // |V=2|P|   FMT   |      PT       |          length               |
    // +---------------+---------------+---------------+---------------+
    // |                  SSRC of packet sender                        |
    // +---------------+---------------+---------------+---------------+
    // |                  SSRC of media source                         |
    // +---------------+---------------+---------------+---------------+
    // |            feedback control information (FCI)                |
    // |                                                               |
    // +---------------+---------------+---------------+---------------+
    //
    // The FMT value 15 is used for the application layers feedback(AFB) message.
    internal class RTCPHeader
    {
        // length       : 16 bits
        // The length of this packet in 32-bit words minus one, including the header and any 
        // padding. This is in line with the definition of the length field used in RTCP sender 
        // and receiver reports
        public List<byte> EncapsulateInHeader(FeedbackType feedBackType, FeedbackMessageType messageType, uint senderSSRC, uint mediaSSRC, List<byte> data)
        {
            var header = new List<byte>();
            
            int rtcpHeaderSize = 12;    // The RTC header has a fixed size of 12 bytes
            int version = 2;            // RTP and RTCP both uses formware compatible protocol version 2

            // feedback type (FT) in FMT
            byte FMT = (byte)feedBackType;

            // Calculate padding
            int payloadSize = rtcpHeaderSize + data.Count;
            int paddingSize = (4 - (payloadSize % 4)) % 4;
            int totalRTCPSize = payloadSize + paddingSize;

            byte padding = (byte)(paddingSize > 0 ? 0x20 : 0x00); // Is padding used?
            byte firstByte = (byte)((version << 6) | padding | (byte)messageType);

            // The length field is counted in number of 32bit words -1 so rtcpSize must be divided by 4 to get number og 32 bit words
            var rtcpLength = (ushort)((totalRTCPSize / 4) - 1);

            header.Add(firstByte);
            header.Add(FMT);
            header.Add((byte)(rtcpLength >> 8));
            header.Add((byte)(rtcpLength & 0xff));

            // Make sure bytes are written with correct endianness!
            header.AddRange(BitConverter.GetBytes(BinaryPrimitives.ReverseEndianness(senderSSRC)));
            header.AddRange(BitConverter.GetBytes(BinaryPrimitives.ReverseEndianness(mediaSSRC)));

            header.AddRange(data);

            // Add padding
            if (paddingSize > 0)
            {
                // Padding 
                for (var i = 0; i < paddingSize - 1; ++i)
                {
                    header.Add((byte)0x00);
                }
                header.Add((byte)paddingSize);
            }

            return header;
        }
    }
}
