/*
 * Converts an RTP timestamp to UTC using an RTCP pair of NTP and RTP times. The sample difference
 * is divided by the clock rate and added to the NTP time, after both values are adjusted for a
 * 32-bit wrap between them.
 */
using System;

namespace Telvonex.BodyWornCamera.WebRTC.RTPBuffer
{
    class RtpToUtcTime
    {
        public static DateTime Convert(RTCPData rtcpData, uint rtpTimestamp, int clockRate)
        {
            uint rtcpRtpTimestamp = rtcpData.RtpTimestamp;

            // Both timestamps are shifted by the same amount so the values straddling the wrap
            // become comparable. For example, RTCP 4294967000 and RTP 200 differ by more than the
            // limit, so the offset is 296, giving 0 and 496; at 90000 Hz that is about 5.5 ms
            // after the NTP time.
            uint wrapOffset = DetectWrapAround(rtpTimestamp, rtcpRtpTimestamp);
            rtcpRtpTimestamp += wrapOffset;
            rtpTimestamp += wrapOffset;

            double rtpSeconds = (double)rtpTimestamp / clockRate; // Interval from startup
            double rtcpRtpSeconds = (double)rtcpRtpTimestamp / clockRate; // Interval from startup
            DateTime ntpTime = NtpToUtc(rtcpData.NtpTimestamp);

            long diffTicks = (long)((rtpSeconds - rtcpRtpSeconds) /*seconds*/ * 1000 /*millis*/ * 10000 /*ticks*/);

            return ntpTime.AddTicks(diffTicks);
        }

        static uint DetectWrapAround(uint rtpTimestamp, uint rtcpTimestamp)
        {
            uint result = 0;
            // A gap within 1000000 of the full 32-bit range is treated as a wrap rather than a
            // real distance.
            if (Math.Abs((long)rtpTimestamp - (long)rtcpTimestamp) > (uint.MaxValue - 1000000L))
            {
                // Wrap-around is done (uint.Maxvalue was not reached before next time stamp jump)
                if (rtpTimestamp > rtcpTimestamp)
                {
                    result = uint.MaxValue - rtpTimestamp + 1;
                }
                else
                {
                    result = uint.MaxValue - rtcpTimestamp + 1;
                }
            }

            return result;
        }

        static uint GetSeconds(ulong timestamp)
        {
            return (uint)((timestamp & 0xffff_ffff_0000_0000) >> 32);
        }

        static long GetTicks(ulong timestamp)
        {
            // The low 32 bits are a fraction of a second, scaled here to 100 ns ticks. For
            // example, 0x80000000 gives 5000000 ticks, which is half a second.
            return (long)(((timestamp & 0x0000_0000_ffff_ffff)) * 1000.0 * 10000.0 / uint.MaxValue);
        }

        static DateTime NtpToUtc(ulong timestamp)
        {
            // The high 32 bits are whole seconds from the NTP epoch, and the fraction is added on
            // top as ticks.
            return new DateTime(1900, 01, 01, 0, 0, 0, 0, DateTimeKind.Utc) +
                TimeSpan.FromSeconds(GetSeconds(timestamp)) + TimeSpan.FromTicks(GetTicks(timestamp));
        }
    }
}
