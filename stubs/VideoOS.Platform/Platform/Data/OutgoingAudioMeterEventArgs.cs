// Stand-in for the VMS SDK (VideoOS.*), the host that is not served: only the members the project calls.
using System;

namespace VideoOS.Platform.Data
{
    /// <summary>The level of the audio being sent to speakers, 0 (silence) to 100.</summary>
    public class OutgoingAudioMeterEventArgs : EventArgs
    {
        public OutgoingAudioMeterEventArgs(int level)
        {
            Level = level;
        }

        public int Level { get; }
    }
}
