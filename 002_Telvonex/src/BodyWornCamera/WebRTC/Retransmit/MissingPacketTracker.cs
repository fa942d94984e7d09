/*
 * Keeps the set of missing RTP sequence numbers and decides which to NACK and when to ask for a
 * key frame. Track opens gaps, and any arrival closes its own. GetTransmitData picks the numbers
 * due for a first or repeated NACK and stamps them through UpdateTransmitData; it also drops
 * numbers left unanswered too long and sets the high-loss flag. TrackRequestKeyFrame clears that
 * flag with a key frame request once the missing set has stayed empty long enough.
 */
using Telvonex.BodyWornCamera.WebRTC.Tools;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Telvonex.BodyWornCamera.WebRTC.Retransmit
{
    public class MissingPacketTracker
    {
        private const int RetransmitTimeoutMs = 600;
        private const int RetransmitRetryMs = 150;
        /// <summary>
        /// Caps both the gap size that Track records and how many numbers GetTransmitData returns
        /// per call.
        /// </summary>
        private const int MaxRetransmit = 20;
        /// <summary>
        /// This is the minimum time between key frame requests, counted from construction for the
        /// first request.
        /// </summary>
        private const int RequestNewKeyFrameLimit = 2000;
        private const int LowPackageLossLimit = 250;

        private readonly SortedDictionary<ushort, MissingPacketData> missingSeqList;
        private DateTime lastKeyFrameRequest = DateTime.MinValue;
        private ushort? lastSequenceNumber;
        private bool highPackageLoss;
        private Stopwatch lowPackageLossTimer;

        public MissingPacketTracker()
        {
            this.missingSeqList = new SortedDictionary<ushort, MissingPacketData>();
            this.highPackageLoss = false;
            this.lastKeyFrameRequest = DateTime.UtcNow;
            this.lowPackageLossTimer = Stopwatch.StartNew();
        }

        public void Track(ushort currentSequenceNumber, bool retransmit)
        {
            // Removing first means any arrival, late or retransmitted, closes its gap.
            // Retransmitted packets never move the baseline, and the first packet only sets it.
            this.missingSeqList.Remove(currentSequenceNumber);

            if (this.lastSequenceNumber.HasValue == false || retransmit)
            {
                this.lastSequenceNumber = retransmit ? this.lastSequenceNumber : currentSequenceNumber;
                return;
            }

            // When IsSeqGreater reports current beyond expected, every number from expected to
            // current-1 is marked missing. If SeqDiff reports more than 20, only the 20 before
            // current are marked; for example, current 1000 adds 980-999.
            ushort expected = (ushort)(this.lastSequenceNumber.Value + 1);
            if (RTPHelper.IsSeqGreater(currentSequenceNumber, expected))
            {
                var iMax = RTPHelper.SeqDiff(currentSequenceNumber, expected);
                if (iMax > MaxRetransmit)
                {
                    expected = (ushort)(currentSequenceNumber - MaxRetransmit);
                }

                for (; expected != currentSequenceNumber; expected++)
                {
                    this.missingSeqList[expected] = new MissingPacketData(expected);
                }
            }
            // Any non-retransmitted packet becomes the new baseline, including one that was not
            // beyond expected.
            this.lastSequenceNumber = currentSequenceNumber;
        }

        public List<ushort> GetTransmitData()
        {
            var result = new List<ushort>();

            // While any entry has never been NACKed, only those entries are returned, and nothing
            // is retried or expired. Otherwise, entries more than 600 ms past their first NACK are
            // removed and set high loss. The rest are returned once 150 ms have passed since their
            // last NACK. ToList snapshots allow removal during iteration.
            if (this.missingSeqList.Any(i => i.Value.LastRetransmitted == DateTime.MinValue))
            {
                foreach (var item in this.missingSeqList.ToList())
                {
                    if (item.Value.LastRetransmitted == DateTime.MinValue)
                    {
                        result.Add(item.Key);
                    }
                }
            }
            else
            {
                foreach (var item in this.missingSeqList.ToList())
                {
                    if (DateTime.UtcNow > item.Value.FirstRetransmitted.AddMilliseconds(RetransmitTimeoutMs))
                    {
                        this.missingSeqList.Remove(item.Key);
                        this.highPackageLoss = true;
                    }
                    else
                    {
                        if (DateTime.UtcNow > item.Value.LastRetransmitted.AddMilliseconds(RetransmitRetryMs))
                        {
                            result.Add(item.Key);
                        }
                    }
                }
            }

            if (result.Count > MaxRetransmit)
            {
                // Keeps the last 20, which are the highest numbers in sorted order; for example,
                // 25 candidates keep the 6th through the 25th.
                result = result.Skip(Math.Max(0, result.Count - MaxRetransmit)).ToList();
            }

            if (result.Count > 0)
            {
                this.UpdateTransmitData(result);
            }

            return result;
        }

        public bool TrackRequestKeyFrame(out bool highLoss)
        {
            bool requestKeyFrame = false;

            // Reset stops and zeroes the stopwatch whenever gaps exist, and Start resumes it, so
            // the elapsed time is how long the set has stayed empty without a break.
            if (this.missingSeqList.Count == 0)
            {
                this.lowPackageLossTimer.Start();
            }
            else
            {
                this.lowPackageLossTimer.Reset();
            }

            if (highPackageLoss && this.lowPackageLossTimer.ElapsedMilliseconds > LowPackageLossLimit &&
                this.missingSeqList.Count == 0 && DateTime.UtcNow > this.lastKeyFrameRequest.AddMilliseconds(RequestNewKeyFrameLimit))
            {
                requestKeyFrame = true;
                lastKeyFrameRequest = DateTime.UtcNow;
                highPackageLoss = false;
            }

            // Reports the flag after any clearing above, so it is false on the call that requests
            // the key frame.
            highLoss = highPackageLoss;
            return requestKeyFrame;
        }

        /// <summary>
        /// Every number passed must still be tracked, because the indexer throws otherwise. The
        /// first NACK sets both timestamps; later NACKs set only LastRetransmitted.
        /// </summary>
        public void UpdateTransmitData(List<ushort> packetToRetransmit)
        {
            foreach (var item in packetToRetransmit)
            {
                if (this.missingSeqList[item].FirstRetransmitted == DateTime.MinValue)
                {
                    this.missingSeqList[item].FirstRetransmitted = this.missingSeqList[item].LastRetransmitted = DateTime.UtcNow;
                }
                else
                {
                    this.missingSeqList[item].LastRetransmitted = DateTime.UtcNow;
                }

                this.missingSeqList[item].NumberOfTries++;
            }
        }
    }
}
