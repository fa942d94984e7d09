/*
 * Recognises an H.264 Annex B key frame by finding three start-code-prefixed NAL units in order:
 * SPS, PPS, then an IDR slice. Each search starts at the header byte of the previous unit.
 */
using System.Runtime.InteropServices;

namespace Telvonex.BodyWornCamera.WebRTC.Retransmit
{
    class NalUnits
    {
        private const int SPS = 7;
        private const int PPS = 8;
        private const int IFRAME = 5;

        public static bool IsKeyFrame(byte[] data)
        {
            return FindNALType(data, 0, out int sPSIndex) == SPS
                && FindNALType(data, sPSIndex, out int pPSIndex) == PPS
                && FindNALType(data, pPSIndex, out int _) == IFRAME;
        }

        static bool IsNALHeader(byte[] data, int index)
        {
            return (data[index] == 0 && data[index + 1] == 0 && data[index + 2] == 0 && data[index + 3] == 1)
                || (data[index] == 0 && data[index + 1] == 0 && data[index + 2] == 1);
        }

        /// <summary>
        /// Returns the low 5 bits of the byte after a 3- or 4-byte start code and sets newIndex to
        /// that byte, or returns -1, which short-circuits IsKeyFrame. The check i + 4 &lt; Length
        /// keeps every read in range.
        /// </summary>
        static int FindNALType(byte[] data, int index, out int newIndex)
        {
            for (int i = index; i <= (data.Length - index) && i + 4 < data.Length; i++)
            {
                if (IsNALHeader(data, i))
                {
                    newIndex = i + (data[i + 2] == 1 ? 3 : 4);
                    return data[newIndex] & 0x1F; // Returnera NAL-enhetstypen
                }
            }
            newIndex = -1;
            return -1; // Ingen NAL-enhet hittad
        }
    }
}
