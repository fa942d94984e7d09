/*
 * Splits the zero-based status list into TWCC chunks, written in order. From each index it counts
 * how many following entries share its status. A run longer than 3 becomes a run-length chunk;
 * otherwise a status vector chunk takes the next 7 or 14 entries, whatever their status. For
 * example, [1,1,1,1,1,0,1] yields a run-length chunk of five and then one vector chunk for the
 * last two. Every chunk consumes at least one entry, so the loop ends.
 */
using System;
using System.Collections.Generic;

namespace Telvonex.BodyWornCamera.WebRTC.RTCP.TWCC
{
    internal class TWCCChunks
    {
        public TWCCChunks()
        {
            
        }

        public List<byte> GenerateChunks(DateTime referenceTime, SortedDictionary<int, TWCCData> statusList)
        {
            var runLengthChunks = new RunLengthChunks();
            var statusVectorChunks = new StatusVectorChunks();

            var returnList = new List<byte>();
            int index = 0;
            while (index < statusList.Count)
            {
                int seqCount = 1;
                while (index + seqCount < statusList.Count
                    && statusList[(ushort)index].Status == statusList[(ushort)(index + seqCount)].Status)
                {
                    seqCount++;
                }

                if (seqCount > 3)
                {
                    returnList.AddRange(runLengthChunks.GenerateRunLengthChunks(index, statusList, out int runLength));
                    index += runLength;
                    continue;
                }

                returnList.AddRange(statusVectorChunks.GenerateStatusChunks(index, statusList, out int count));
                index += count;
            }

            return returnList;
        }
    }
}
