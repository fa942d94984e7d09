/*
 * Carries one assembled video frame to handlers. The RTP timestamp, key-frame flag, channel count
 * and frame bytes are set once in the constructor.
 */
using System;

namespace Telvonex.BodyWornCamera.WebRTC.Retransmit.Events
{
    /// <summary>
    /// A video frame assembled from RTP packets (H.264 Annex B).
    /// </summary>
    public class VideoFrameEventArgs : EventArgs
    {
        public VideoFrameEventArgs(uint timestamp, bool isKeyFrame, int channelCount, byte[] payloadData)
        {
            Timestamp = timestamp;
            IsKeyFrame = isKeyFrame;
            ChannelCount = channelCount;
            PayloadData = payloadData;
        }

        public uint Timestamp { get; }

        public bool IsKeyFrame { get; }

        public int ChannelCount { get; }

        /// <summary>
        /// The array reference is kept as passed, not copied.
        /// </summary>
        public byte[] PayloadData { get; }
    }
}
