/*
 * Encodes a run of identical packet statuses, starting at a given index, as one 16-bit TWCC
 * run-length chunk.
 */
using System;
using System.Collections.Generic;

namespace Telvonex.BodyWornCamera.WebRTC.RTCP.TWCC
{
    internal class RunLengthChunks
    {
        private const int LargeDeltaLimit = 8191;
        private const int MinDeltaLimit = 1;

        public RunLengthChunks()
        {
        }

        /// <summary>
        /// Counts the consecutive entries from index whose status matches the first one. Keys must
        /// run contiguously from index, because each is looked up by integer key.
        /// </summary>
        public List<byte> GenerateRunLengthChunks(int index, SortedDictionary<int, TWCCData> packetStatuses, out int runLength)
        {
            var byteList = new List<byte>();
            int status = (int)packetStatuses[index].Status;
            runLength = 0;

            for (int i = index; i < packetStatuses.Count && (int)packetStatuses[i].Status == status; i++)
            {
                runLength++;
            }

            this.AddRunLengthChunkToByteList(byteList, status, runLength);
            return byteList;
        }

        /// <summary>
        /// The chunk is written big-endian: bit 15 is 0, bits 14-13 carry the status and bits 12-0
        /// the run length. Status 1 with a run of 20 gives 0x2014. Runs above 8191 throw instead of
        /// being split.
        /// </summary>
        private void AddRunLengthChunkToByteList(List<byte> byteList, int packetStatus, int runLength)
        {
            if (runLength < MinDeltaLimit || runLength > LargeDeltaLimit)
            {
                throw new ArgumentOutOfRangeException("Run length must be between 1 and 8191.");
            }

            if (packetStatus < 0 || packetStatus > 3)
            {
                throw new ArgumentOutOfRangeException("Packet status must be 0, 1, 2, or 3.");
            }

            // Packet Status
            ushort runLengthChunk = (ushort)(0 | (packetStatus << 13) | runLength & LargeDeltaLimit);

            // Lägg till chunken i byte-listan
            byteList.Add((byte)((runLengthChunk >> 8) & 0xFF));
            byteList.Add((byte)(runLengthChunk & 0xFF));
        }
    }
}
