// Stand-in for the VMS SDK (VideoOS.*), the host that is not served: the driver framework, only the members the driver calls.
using System;

namespace VideoOS.Platform.DriverFramework.Data
{
    public class VideoHeader : BaseDataHeader
    {
        /// <summary>A number (see VideoOS.Platform.Data.CodecTypeEnum), not an enum.</summary>
        public uint CodecType { get; set; }

        public DateTime TimestampFrame { get; set; }

        public DateTime TimestampSync { get; set; }

        public bool SyncFrame { get; set; }
    }
}
