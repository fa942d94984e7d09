// Stand-in for SharpDX.DirectInput, which is not served; this machine has no DirectInput and no game controller attached.
using System;

namespace SharpDX.DirectInput
{
    public class DeviceInstance
    {
        public Guid InstanceGuid { get; set; }

        public string InstanceName { get; set; }

        public DeviceType Type { get; set; }
    }
}
