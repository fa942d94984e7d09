// Stand-in for the VMS SDK (VideoOS.*), the host that is not served: only the members the project calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace VideoOS.Platform.Data
{
    /// <summary>
    /// Sends the microphone of this machine to speakers through their recording server. The
    /// stand-in has no microphone: it transmits silence, reporting its level every 100 ms.
    /// </summary>
    public class OutgoingSpeakerController : IDisposable
    {
        private Timer meterTimer;

        public delegate void OutgoingAudioMeterEventHandler(object sender, OutgoingAudioMeterEventArgs e);

        public event OutgoingAudioMeterEventHandler OutgoingAudioMeterEvent;

        /// <summary>Starts sending to the speakers; a speaker unknown to the site fails with PathNotFoundMIPException.</summary>
        public void StartTransmit(IEnumerable<FQID> speakers)
        {
            var unknown = speakers.FirstOrDefault(s => Configuration.Instance.GetItem(s) == null);
            if (unknown != null)
            {
                throw new PathNotFoundMIPException("No speaker " + unknown);
            }

            meterTimer = new Timer(_ => OutgoingAudioMeterEvent?.Invoke(this, new OutgoingAudioMeterEventArgs(0)), null, 0, 100);
        }

        public void StopTransmit()
        {
            meterTimer?.Dispose();
            meterTimer = null;
        }

        public void Dispose()
        {
            StopTransmit();
        }
    }
}
