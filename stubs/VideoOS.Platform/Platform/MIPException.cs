// Stand-in for the VMS SDK (VideoOS.*), the host that is not served: only the members the project calls.
using System;

namespace VideoOS.Platform
{
    [Serializable]
    public class MIPException : System.Exception
    {
        public MIPException(string message)
            : base(message)
        {
        }

        public MIPException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
