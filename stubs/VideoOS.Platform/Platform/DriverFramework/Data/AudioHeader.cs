// Stand-in for the VMS SDK (VideoOS.*), the host that is not served: the driver framework, only the members the driver calls.
using System;

namespace VideoOS.Platform.DriverFramework.Data
{
    public class AudioHeader : BaseDataHeader
    {
        public uint CodecType { get; set; }

        public int CodecSubtype { get; set; }

        public DateTime Timestamp { get; set; }

        public int ChannelCount { get; set; }

        public int BitsPerSample { get; set; }

        public int Frequency { get; set; }

        public int SampleCount { get; set; }
    }
}
