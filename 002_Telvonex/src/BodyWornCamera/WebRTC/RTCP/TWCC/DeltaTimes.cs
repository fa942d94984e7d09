/*
 * Builds the receive-delta bytes of a feedback packet from packet arrival records, and can also
 * log those records for debugging. CreateDeltaList walks the records in ascending key order. It
 * measures each received packet against the previous received one, starting from the given
 * reference time.
 */
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using Telvonex.BodyWornCamera.WebRTC.Tools;

namespace Telvonex.BodyWornCamera.WebRTC.RTCP.TWCC
{
    class DeltaTimes
    {
        /// <summary>
        /// Deltas are counted in quarter-millisecond units.
        /// </summary>
        const int MicrosecondsPerDeltaUnit = 250;
        readonly WebRtcLog webRtcLog;

        public DeltaTimes(WebRtcLog webRtcLog)
        {
            this.webRtcLog = webRtcLog;
        }
        
        public List<byte> CreateDeltaList(DateTime referenceTime, SortedDictionary<int, TWCCData> arrivalTimes)
        {
            var deltaList = new List<byte>();
            DateTime timeStamp = referenceTime;

            foreach (var data in arrivalTimes)
            {
                // Only packets marked with a small or large delta get bytes. Other statuses are
                // skipped and leave the running timestamp unchanged, so the next delta is measured
                // from the last received packet.
                if ((data.Value.Status == PacketStatus.SmallDelta) || (data.Value.Status == PacketStatus.LargeDelta))
                {
                    // Ticks are 100 ns, so dividing by 10 gives microseconds and dividing by 250
                    // gives units. For example, 1.5 ms is 15000 ticks, which is 1500 microseconds,
                    // which is 6 units.
                    var deltaIn250MicrosecondsUnits = (int)((data.Value.ReceiveTime - timeStamp).Ticks / 10 / MicrosecondsPerDeltaUnit); // 0.1 microsecond per tick

                    // A small delta fits in one byte. A large one is written as a 16-bit
                    // big-endian value, high byte first.
                    if (!RTPHelper.IsLargeDelta(timeStamp, data.Value.ReceiveTime))
                    {
                        deltaList.Add((byte)deltaIn250MicrosecondsUnits);
                    }
                    else
                    {
                        byte highByte = (byte)((deltaIn250MicrosecondsUnits >> 8) & 0xFF);
                        byte lowByte = (byte)(deltaIn250MicrosecondsUnits & 0xFF);
                        deltaList.Add(highByte); 
                        deltaList.Add(lowByte);
                    }
                    timeStamp = data.Value.ReceiveTime;
                }
            }

            return deltaList;
        }

        void LogDeltaAndStatus(DateTime referenceTime, SortedDictionary<int, TWCCData> arrivalTimes)
        {
            DateTime timeStamp = referenceTime;

            foreach (var data in arrivalTimes)
            {
                var message = $"pos {data.Key} seq {data.Value.SequenceNumber} " +
                            $"time {data.Value.ReceiveTime:o} " +
                            $"status {data.Value.Status}";

                // The delta is only shown when both this arrival and the previous one have a time
                // set.
                if ((data.Value.ReceiveTime != DateTime.MinValue) && (timeStamp != DateTime.MinValue))
                {
                    message += $"delta {(data.Value.ReceiveTime - timeStamp).TotalMilliseconds}";
                }
                
                this.webRtcLog.Debug(message);

                timeStamp = data.Value.ReceiveTime;
            }
        }
    }
}
