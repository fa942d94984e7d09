// Stand-in for SIPSorcery's H.264 RTP depacketiser and video framer (SIPSorcery is not served). It
// rebuilds Annex B access units (00 00 00 01 before every NAL unit) from RFC 6184 payloads: single
// NAL units, STAP-A aggregates and FU-A fragments; the marker bit ends a frame.
using System;
using System.Collections.Generic;
using System.IO;
using SIPSorceryMedia.Abstractions;

namespace SIPSorcery.Net
{
    public class H264Depacketiser
    {
        private const int StapA = 24;
        private const int FuA = 28;
        private static readonly byte[] StartCode = { 0, 0, 0, 1 };

        private readonly List<byte[]> nalUnits = new List<byte[]>();
        private readonly List<byte> fragment = new List<byte>();
        private uint currentTimestamp;

        /// <summary>
        /// Adds one RTP payload; when the marker bit ends the frame, returns the frame as an Annex B
        /// stream, else null.
        /// </summary>
        public virtual MemoryStream ProcessRTPPayload(byte[] rtpPayload, ushort seqNum, uint timestamp, int markbit, out bool isKeyFrame)
        {
            isKeyFrame = false;
            if (timestamp != currentTimestamp)
            {
                nalUnits.Clear();
                fragment.Clear();
                currentTimestamp = timestamp;
            }

            if (rtpPayload != null && rtpPayload.Length > 0)
            {
                AddPayload(rtpPayload);
            }

            if (markbit == 0)
            {
                return null;
            }

            var frame = new MemoryStream();
            foreach (var nal in nalUnits)
            {
                isKeyFrame |= (nal[0] & 0x1F) == 5;
                frame.Write(StartCode, 0, StartCode.Length);
                frame.Write(nal, 0, nal.Length);
            }

            nalUnits.Clear();
            fragment.Clear();
            return frame;
        }

        private void AddPayload(byte[] payload)
        {
            var type = payload[0] & 0x1F;
            if (type == StapA)
            {
                var index = 1;
                while (index + 2 <= payload.Length)
                {
                    var size = (payload[index] << 8) | payload[index + 1];
                    index += 2;
                    if (size == 0 || index + size > payload.Length)
                    {
                        break;
                    }

                    var nal = new byte[size];
                    Buffer.BlockCopy(payload, index, nal, 0, size);
                    nalUnits.Add(nal);
                    index += size;
                }
            }
            else if (type == FuA)
            {
                if (payload.Length < 2)
                {
                    return;
                }

                var start = (payload[1] & 0x80) != 0;
                var end = (payload[1] & 0x40) != 0;
                if (start)
                {
                    fragment.Clear();
                    fragment.Add((byte)((payload[0] & 0xE0) | (payload[1] & 0x1F)));
                }

                if (fragment.Count == 0)
                {
                    return;
                }

                for (var i = 2; i < payload.Length; i++)
                {
                    fragment.Add(payload[i]);
                }

                if (end)
                {
                    nalUnits.Add(fragment.ToArray());
                    fragment.Clear();
                }
            }
            else
            {
                nalUnits.Add((byte[])payload.Clone());
            }
        }
    }

    public class RtpVideoFramer
    {
        private readonly VideoCodecsEnum codec;
        private readonly int maxFrameSize;
        private readonly H264Depacketiser depacketiser = new H264Depacketiser();
        private int currentFrameSize;
        private uint currentTimestamp;

        public RtpVideoFramer(VideoCodecsEnum codec, int maxFrameSize)
        {
            if (codec != VideoCodecsEnum.H264)
            {
                throw new NotSupportedException($"The video framer does not support {codec}.");
            }

            this.codec = codec;
            this.maxFrameSize = maxFrameSize;
        }

        /// <summary>
        /// Adds one RTP packet of a frame; returns the complete frame when the packet carries the
        /// marker bit, else null. A frame bigger than the maximum size is dropped.
        /// </summary>
        public byte[] GotRtpPacket(RTPPacket rtpPacket)
        {
            if (rtpPacket.Header.Timestamp != currentTimestamp)
            {
                // A new frame: what was left of an incomplete one is dropped.
                currentTimestamp = rtpPacket.Header.Timestamp;
                currentFrameSize = 0;
            }

            currentFrameSize += rtpPacket.Payload.Length;
            var frame = depacketiser.ProcessRTPPayload(rtpPacket.Payload, rtpPacket.Header.SequenceNumber,
                rtpPacket.Header.Timestamp, rtpPacket.Header.MarkerBit, out _);
            if (frame == null)
            {
                return null;
            }

            var tooBig = currentFrameSize > maxFrameSize;
            currentFrameSize = 0;
            return tooBig ? null : frame.ToArray();
        }
    }
}
