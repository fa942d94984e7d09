// Stand-in for the VMS SDK (VideoOS.*), the host that is not served: the driver framework, only the members the driver calls.
using System;

namespace VideoOS.Platform.DriverFramework.Data
{
    public class MetadataHeader : BaseDataHeader
    {
        public DateTime Timestamp { get; set; }
    }
}
