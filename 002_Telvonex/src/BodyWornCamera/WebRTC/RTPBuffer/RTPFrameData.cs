/*
 * Describes one buffered item. It is either a media frame with its RTP time, payload and clock
 * information, or a control marker such as Stop that carries only its type.
 */
using System;

namespace Telvonex.BodyWornCamera.WebRTC.RTPBuffer
{
    public class RTPFrameData
    {
        public RTPFrameData(RTPFrameDataType type, uint time, byte[] payloadData, int clockRate, int channelCount, bool isSyncFrame, bool newSession)
        {
            this.Type = type;
            // Stays at MinValue until the buffer converts the RTP time as the frame is dequeued.
            this.UtcTime = DateTime.MinValue;
            this.Time = time;
            this.PayloadData = payloadData;
            this.IsSyncFrame = isSyncFrame;
            this.ChannelCount = channelCount;
            this.ClockRate = clockRate;
            this.NewSession = newSession;
        }

        public RTPFrameData(RTPFrameDataType type)
        {
            // Frame items must use the full constructor so that payload and clock rate are set.
            if (type == RTPFrameDataType.RTPFrame)
                throw new ArgumentException("RTPFrame needs full frame info");

            this.Type = type;
        }

        public RTPFrameDataType Type { get; }
        public uint Time { get; set; }
        public DateTime UtcTime { get; set; }
        public byte[] PayloadData { get; }
        public bool IsSyncFrame { get; set; }
        public int ClockRate { get; }
        public int ChannelCount { get; }
        public bool NewSession { get; }
    }
}
