/*
 * Pairs an NTP wall-clock timestamp with the RTP timestamp of the same instant, serving as the
 * reference for converting RTP times to UTC.
 */
namespace Telvonex.BodyWornCamera.WebRTC.RTPBuffer
{
    public class RTCPData
    {
        public RTCPData(ulong ntpTimestamp, uint rtpTimestamp)
        {
            this.NtpTimestamp = ntpTimestamp;
            this.RtpTimestamp = rtpTimestamp;
        }

        public ulong NtpTimestamp { get; }
        public uint RtpTimestamp { get; }
    }
}
