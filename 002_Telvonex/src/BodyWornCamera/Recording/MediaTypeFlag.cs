/*
 * Bit flags, so one value can name several media types; All combines the three types into 0x07.
 */
using System;

namespace Telvonex.BodyWornCamera.Recording
{
    [Flags]
    public enum MediaTypeFlag
    {
        None = 0x00,
        Video = 0x01,
        Audio = 0x02,
        Metadata = 0x04,
        All = Video | Audio | Metadata
    }
}
