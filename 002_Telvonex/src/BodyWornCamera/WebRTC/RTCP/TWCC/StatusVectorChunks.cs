/*
 * Packs the next few packet statuses into one 16-bit TWCC status vector chunk and reports through
 * runLength how many entries it consumed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Telvonex.BodyWornCamera.WebRTC.RTCP.TWCC
{
    internal class StatusVectorChunks
    {
        public StatusVectorChunks()
        {
        }

        public List<byte> GenerateStatusChunks(int indexStart, SortedDictionary<int, TWCCData> statusList, out int runLength)
        {
            var byteList = new List<byte>();

            runLength = 0;
            int index = indexStart;

            // The symbol size is decided over the whole list, not just this chunk. Any LargeDelta
            // or Reserved entry switches to 2-bit symbols, 7 per chunk; otherwise the chunk holds
            // 14 one-bit symbols.
            bool hasLargeDelta = statusList.Values.Any(data => data.Status.Equals(PacketStatus.LargeDelta));
            bool hasReservedStatus = statusList.Values.Any(data => data.Status.Equals(PacketStatus.Reserved));
            bool useTwoBitSymbols = hasLargeDelta | hasReservedStatus;

            // Set the first bit to 1 to indicate this is a status vector chunk
            ushort statusChunk = (ushort)(0x8000 | (useTwoBitSymbols ? 0x4000 : 0));
            int itemsPerWordChunk = useTwoBitSymbols ? 7 : 14;
            int itemWords = useTwoBitSymbols ? 2 : 1;

            for (ushort i = 0; i < itemsPerWordChunk && index + i < statusList.Count; i++)
            {
                // The first item lands in the highest bits: shift 13 in 1-bit mode and 12 in 2-bit
                // mode. Unused trailing slots stay 0 when the list ends early.
                int shift = (itemsPerWordChunk - 1 - i) * itemWords;
                statusChunk |= (ushort)(((int)statusList[(ushort)(index + i)].Status) << shift);
                runLength++;
            }

            byteList.Add((byte)(statusChunk >> 8));
            byteList.Add((byte)(statusChunk & 0xFF));

            return byteList;
        }
    }
}
