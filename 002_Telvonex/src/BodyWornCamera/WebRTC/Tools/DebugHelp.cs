/*
 * Renders the first bytes of a buffer as uppercase hex without separators, for example {0x0A,
 * 0xFF} as "0AFF".
 */
using System;

namespace Telvonex.BodyWornCamera.WebRTC.Tools
{
    internal class DebugHelp
    {
        public static string ByteArrayToHexString(byte[] byteArray, int length)
        {
            // The clamp means a length beyond the buffer never reads past its end.
            int len = Math.Min(byteArray.Length, length);
            return BitConverter.ToString(byteArray, 0, len).Replace("-", string.Empty);
        }
    }
}
