// Stand-in for the VMS SDK (VideoOS.*), the host that is not served: the driver framework, only the members the driver calls.
using System;

namespace VideoOS.Platform.DriverFramework.Managers
{
    /// <summary>A span of recorded data on the device.</summary>
    public class SequenceEntry
    {
        public DateTime StartTime { get; set; }

        public DateTime EndTime { get; set; }
    }
}
