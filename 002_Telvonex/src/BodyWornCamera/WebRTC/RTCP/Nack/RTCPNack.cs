/*
 * Turns a list of lost RTP sequence numbers into NACK feedback. Each 4-byte block holds a 16-bit
 * base sequence number and a 16-bit mask, where bit k marks base+k+1 as also lost. CreateRTCPNack
 * sorts and trims the list, packs every block through CreateNackBlocks and wraps the blocks in an
 * RTPFB/NACK RTCP header. GenerateMask builds only the first block, so a caller can send it, drop
 * the numbers it covers and call again.
 */
using Telvonex.BodyWornCamera.WebRTC;
using System.Collections.Generic;

namespace Telvonex.BodyWornCamera.WebRTC.RTCP.Nack
{
    public class RTCPNack
    {
        /// <summary>
        /// Each block is 4 bytes, so 364 blocks add up to 1456 bytes of block data.
        /// </summary>
        private const int MaxNoOfNackBlocks = 364;     // watch out if changing this the packet max length (now 1500 bytes approximately)

        public byte[] CreateRTCPNack(uint senderSsrc, uint mediaSsrc, List<ushort> lostSeq)
        {
            // Sorts the caller's list in place. When trimming, the lowest numbers are dropped and
            // the highest 364 are kept.
            lostSeq.Sort();
            if (lostSeq.Count > MaxNoOfNackBlocks)
            {
                lostSeq.RemoveRange(0, lostSeq.Count - MaxNoOfNackBlocks);
            }
            List<byte> feedbackPacket = new List<byte>();
            RTCPHeader rtcpHeader = new RTCPHeader();
            List<byte> nackblocks = CreateNackBlocks(lostSeq);
            feedbackPacket.AddRange(rtcpHeader.EncapsulateInHeader(FeedbackType.RTPFB, FeedbackMessageType.NACK, senderSsrc, mediaSsrc, nackblocks));
            return feedbackPacket.ToArray();
        }

        /// <summary>
        /// The list must be non-empty and sorted. Example: [100, 101, 105, 120] gives base 100 and
        /// mask 0x0011 (bits 0 and 4), with lastSeq 105, because 120 is more than 16 past the base.
        /// </summary>
        public ushort GenerateMask(List<ushort> lostSeq, out ushort currentBitmask, out ushort lastSeq)
        {
            ushort baseSeq = lostSeq[0];
            currentBitmask = 0; // base seq exists, no need to send it again
            ushort latestSeq = baseSeq;
            lastSeq = latestSeq;

            for (int i = 1; i < lostSeq.Count; i++)
            {
                latestSeq = lostSeq[i];
                if (latestSeq - baseSeq <= 16)
                {
                    currentBitmask |= (ushort)(1 << (latestSeq - baseSeq - 1));
                    lastSeq = latestSeq;
                    continue;
                }

                return baseSeq;
            }

            return baseSeq;
        }

        private List<byte> CreateNackBlocks(List<ushort> lostSeq)
        {
            List<byte> nackblocks = new List<byte>();

            // Uses the same grouping as GenerateMask but keeps going: a number more than 16 past
            // start flushes the current block big-endian and opens a new one, and the last block
            // is written after the loop.
            int start = lostSeq[0];
            int blp = 0;
            for (int i = 1; i < lostSeq.Count; i++)
            {
                int value = lostSeq[i];

                if (value - start <= 16)
                {
                    blp |= 1 << (value - start - 1);
                    continue;
                }

                nackblocks.Add((byte)((start >> 8) & 0xFF));        // Base Sequence Number (first byte) 
                nackblocks.Add((byte)(start & 0xFF));               // (second byte)
                nackblocks.Add((byte)((blp >> 8) & 0xFF));          // Bitmasked Bad Blocks (first byte)
                nackblocks.Add((byte)(blp & 0xFF));                 // (second byte)

                start = value;
                blp = 0;
            }

            nackblocks.Add((byte)((start >> 8) & 0xFF));        // Base Sequence Number (first byte) 
            nackblocks.Add((byte)(start & 0xFF));               // (second byte)
            nackblocks.Add((byte)((blp >> 8) & 0xFF));          // Bitmasked Bad Blocks (first byte)
            nackblocks.Add((byte)(blp & 0xFF));                 // (second byte)

            return nackblocks;
        }
    }
}
