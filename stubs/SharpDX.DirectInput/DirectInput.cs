// Stand-in for SharpDX.DirectInput, which is not served; this machine has no DirectInput and no game controller attached.
using System;
using System.Collections.Generic;

namespace SharpDX.DirectInput
{
    public class DirectInput : IDisposable
    {
        /// <summary>No game controller is attached here, so every enumeration is empty.</summary>
        public IList<DeviceInstance> GetDevices(DeviceClass deviceClass, DeviceEnumerationFlags flags)
        {
            return new List<DeviceInstance>();
        }

        public void Dispose()
        {
        }
    }
}
