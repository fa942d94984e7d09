/*
 * Queues audio RTP payloads in the shared frame buffer. For MPEG4-GENERIC payloads, the AU header
 * section is stripped first so only the access unit data is stored.
 */
using System;
using SIPSorcery.Net;
using SIPSorceryMedia.Abstractions;

namespace Telvonex.BodyWornCamera.WebRTC.RTPBuffer
{
    public class AudioRTPMediaFrameBuffer : RTPMediaFrameBuffer
    {
        public AudioRTPMediaFrameBuffer(int maxBufferSize) : base(maxBufferSize)
        {
        }

        public void AddRTPData(RTPPacket rtpPacket, AudioFormat format)
        {
            byte[] payload;
            // The format name is matched case-insensitively by upper-casing it. A payload too
            // short for its AU header section is dropped without queuing anything.
            if (format.FormatName.ToUpper().Equals("MPEG4-GENERIC"))
            {
                payload = RemoveAUHeader(rtpPacket);
                if (payload == null)
                {
                    return;
                }
            }
            else
            {
                payload = rtpPacket.Payload;
            }
            AddRTPFrame(rtpPacket.Header.Timestamp, payload, format.RtpClockRate, format.ChannelCount, false);
        }

        private byte[] RemoveAUHeader(RTPPacket rtpPacket)
        {
            if (rtpPacket.Payload == null || rtpPacket.Payload.Length < 2)
            {
                return null;
            }

            // The first two bytes give the AU header section length in bits; that length is
            // rounded up to bytes and the two length bytes are added. For example, 0x0010 is 16
            // bits, or 2 bytes, so 4 bytes are skipped in total.
            var auheaderLength = (((rtpPacket.Payload[0] << 8 | rtpPacket.Payload[1]) + 7) / 8) + 2;
            // Returns null when the declared headers run past the payload end. A payload of
            // exactly the header length gives an empty array.
            if (auheaderLength > rtpPacket.Payload.Length)
            {
                return null;
            }

            var startByte = auheaderLength;
            var newPayload = new byte[rtpPacket.Payload.Length - auheaderLength];
            Buffer.BlockCopy(rtpPacket.Payload, startByte, newPayload, 0, rtpPacket.Payload.Length - auheaderLength);

            return newPayload;
        }
    }
}
