// Stand-in for the VMS SDK (VideoOS.*), the host that is not served: only the members the project calls.
using System;

namespace VideoOS.Platform
{
    [Serializable]
    public class ServerFaultMIPException : MIPException
    {
        public ServerFaultMIPException(string message)
            : base(message)
        {
        }

        public ServerFaultMIPException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
