// Stand-in for the VMS SDK (VideoOS.*), the host that is not served: only the members the project calls (grown for the body-worn service, 006).
using System.Collections.Generic;

namespace VideoOS.Platform.ConfigurationItems
{
    public class MicrophoneFolder : DeviceFolder<Microphone>
    {
        internal MicrophoneFolder(string path)
            : base(path, "Microphone", i => new Microphone(null, i.Path))
        {
        }

        public List<Microphone> Microphones => Items;
    }
}
