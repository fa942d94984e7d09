// Stand-in for the VMS SDK (VideoOS.*), the host that is not served: the driver framework, only the members the driver calls.
using System;

namespace VideoOS.Platform.DriverFramework.Exceptions
{
    /// <summary>A driver throws it when its link to the hardware is gone; the host reconnects.</summary>
    public class ConnectionLostException : Exception
    {
        public ConnectionLostException(string message) : base(message)
        {
        }
    }
}
