// Stand-in for the VMS SDK (VideoOS.*), the host that is not served: the driver framework, only the members the driver calls.
using System;
using System.Collections.Generic;

namespace VideoOS.Platform.DriverFramework.Data
{
    /// <summary>The frames of one ReadData, with the times of the next and the previous read.</summary>
    public class PlaybackReadResponse
    {
        public int SequenceNumber { get; set; }

        public DateTime Next { get; set; }

        public DateTime Previous { get; set; }

        public ICollection<PlaybackFrame> Frames { get; set; }
    }
}
