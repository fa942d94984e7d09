// Stand-in for the VMS SDK (VideoOS.*), the host that is not served: the driver framework, only the members the driver calls.
using System;
using VideoOS.Platform.DriverFramework.Data;

namespace VideoOS.Platform.DriverFramework.Managers
{
    /// <summary>One live stream session of a SessionEnabledStreamManager.</summary>
    public abstract class BaseStreamSession
    {
        public abstract bool GetLiveFrame(TimeSpan timeout, out BaseDataHeader header, out byte[] data);

        public abstract void Close();
    }
}
