/*
 * Builds a transport-wide congestion control feedback packet from received-packet records keyed by
 * extended sequence number. GenerateTwccData first passes the dictionary through UpdateData, which
 * marks entries that arrived too long after their predecessor as LargeDelta and inserts
 * NotReceived entries for every gap. It then renumbers the records from zero and joins the TWCC
 * header, the status chunks and the receive deltas inside an RTPFB/TWCC RTCP header. The caller's
 * dictionary is changed in place, and SessionStatistics counts each inserted gap.
 */
using Telvonex.BodyWornCamera.WebRTC.Stats;
using Telvonex.BodyWornCamera.WebRTC.Tools;
using System;
using System.Collections.Generic;

namespace Telvonex.BodyWornCamera.WebRTC.RTCP.TWCC
{
    class RTCPTwcc
    {
        private readonly WebRtcLog webRtcLog;
        private readonly SessionStatistics statistics;

        public RTCPTwcc(WebRtcLog webRtcLog, SessionStatistics statistics)
        {
            this.webRtcLog = webRtcLog;
            this.statistics = statistics;
        }

        public byte[] GenerateTwccData(uint senderSSRC, uint mediaSSRC, uint extendedBaseSeq, DateTime referenceTime,
            byte feedbackPacketCount, SortedDictionary<uint, TWCCData> packetStatuses)
        {
            var rTCPHeader = new RTCPHeader();
            var tWCCChunks = new TWCCChunks();

            // This must run before the count below, so that the packet status count includes the
            // NotReceived entries added for gaps.
            packetStatuses = this.UpdateData(referenceTime, packetStatuses);
            // Only the low 16 bits go on the wire; for example, 0x00010005 becomes 5.
            ushort baseSeq = (ushort)(extendedBaseSeq & 0xFFFF);
            var statusListUshort = this.ConvertToZeroBasedUshortList(packetStatuses);
            var deltaTimes = new DeltaTimes(this.webRtcLog);

            List<byte> twccHeader = TWCCHeader.TWCCHead(baseSeq, (ushort)packetStatuses.Count,
                RTPHelper.CalculateReferenceTime(referenceTime), feedbackPacketCount);
            List<byte> chunks = tWCCChunks.GenerateChunks(referenceTime, statusListUshort);
            List<byte> deltaList = deltaTimes.CreateDeltaList(referenceTime, statusListUshort);

            var feedbackPacket = new List<byte>();
            List<byte> data = new List<byte>();
            data.AddRange(twccHeader);
            data.AddRange(chunks);
            data.AddRange(deltaList);
            feedbackPacket.AddRange(rTCPHeader.EncapsulateInHeader(FeedbackType.RTPFB,
                FeedbackMessageType.TWCC,
                senderSSRC,
                mediaSSRC, data));
            return feedbackPacket.ToArray();
        }

        public SortedDictionary<uint, TWCCData> UpdateData(DateTime referenceTime, SortedDictionary<uint, TWCCData> currentList)
        {
            // The first entry is compared with the reference time and each later one with the
            // entry before it in key order. Gap entries are added after this pass, so they keep
            // NotReceived.
            DateTime previousData = referenceTime;
            foreach (var item in currentList)
            {
                if (RTPHelper.IsLargeDelta(previousData, item.Value.ReceiveTime))
                {
                    item.Value.Status = PacketStatus.LargeDelta;
                }

                previousData = item.Value.ReceiveTime;
            }

            this.AddMissingSequenceNumbers(currentList);
            return currentList;
        }

        public void AddMissingSequenceNumbers(SortedDictionary<uint, TWCCData> currentList)
        {
            // The keys are copied first because adding to a SortedDictionary while enumerating it
            // throws. For example, keys 10 and 13 add 11 and 12 and count two missing packets.
            var keys = new List<uint>(currentList.Keys);

            for (int i = 0; i < keys.Count - 1; i++)
            {
                var expected = keys[i];
                var next = keys[i + 1];
                for (uint missing = expected + 1; missing < next; missing++)
                {
                    if (currentList.ContainsKey(missing) == false)
                    {
                        this.statistics.MissingPackage();
                        currentList.Add(missing, new TWCCData(DateTime.MinValue, PacketStatus.NotReceived, missing));
                    }
                }
            }
        }

        /// <summary>
        /// A SortedDictionary enumerates in ascending key order, so index 0 is the lowest sequence
        /// number and the chunk builders can look up keys 0 to Count-1 without gaps.
        /// </summary>
        private SortedDictionary<int, TWCCData> ConvertToZeroBasedUshortList(SortedDictionary<uint, TWCCData> packetStatuses)
        {
            int count = 0;
            var list = new SortedDictionary<int, TWCCData>();
            foreach (var item in packetStatuses)
            {
                list.Add(count, item.Value);
                count++;
            }

            return list;
        }
    }
}
