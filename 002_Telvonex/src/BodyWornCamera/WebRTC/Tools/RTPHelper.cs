/*
 * Compares 16-bit RTP sequence numbers across wraparound and converts times into the units of a
 * 24-bit reference clock and of 250-microsecond delta steps.
 */
using System;

namespace Telvonex.BodyWornCamera.WebRTC.Tools
{
    public class RTPHelper
    {
        public static bool IsSeqLessOrEqual(ushort seq1, ushort seq2)
        {
            return IsSeqLess(seq1, seq2) || (seq1 == seq2);
        }

        public static bool IsSeqLess(ushort seq1, ushort seq2)
        {
            // A forward distance above 32767 counts as behind. Example: seq1 65535 and seq2 0 give
            // (65535 + 65536) % 65536 = 65535, so 65535 is less than 0.
            return (seq1 - seq2 + ushort.MaxValue + 1) % (ushort.MaxValue + 1) > short.MaxValue;
        }

        public static bool IsSeqGreater(ushort seq1, ushort seq2)
        {
            return (!IsSeqLess(seq1, seq2)) && (!(seq1 == seq2));
        }

        public static int SeqDiff(ushort sequenceNumber, ushort mainSequenceNumber)
        {
            // The signed distance is in -32767..32768. Example: 2 against 65534 gives 4, while
            // 65534 against 2 gives 65532 - 65536 = -4.
            var diff = (sequenceNumber - mainSequenceNumber + 65536) % 65536;

            if (diff > 32768)
            {
                diff -= 65536;
            }

            return diff;
        }

        private const int incrementBase = 64;
        private const int wraparound64Bit = 0x1000000;  // RTP H264 Clock wraps around at 24 bits.

        public static uint CalculateReferenceTime(DateTime currentTime)
        {
            DateTime firstDateTime = DateTime.MinValue;
            // Milliseconds since DateTime.MinValue in 64 ms steps, masked to the low 24 bits, so
            // the result is within 0..16777215.
            return (uint)((long)((currentTime - firstDateTime).TotalMilliseconds / incrementBase) & 0xffffff);
        }

        private const int StepMicroSeconds = 250;
        private const int OneByteMin = -127;  // -127..127 is reserved for 8bit time deltas
        private const int OneByteMax = 127;

        public static bool IsLargeDelta(DateTime time, DateTime refTime)
        {
            // Ticks are 100 ns, so dividing by 10 gives microseconds and dividing by 250 gives
            // steps. Example: 20 ms is 80 steps and not large, while 40 ms is 160 steps and large.
            int increments = (int)((time.Ticks - refTime.Ticks) / 10 / StepMicroSeconds);

            if (increments >= OneByteMin && increments <= OneByteMax)
            {
                return false;
            }

            return true;
        }

        private static long baseArrivalTimeMs = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
    }
}
