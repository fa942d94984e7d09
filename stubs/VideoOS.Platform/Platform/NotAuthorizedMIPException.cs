// Stand-in for the VMS SDK (VideoOS.*), the host that is not served: only the members the project calls.
using System;

namespace VideoOS.Platform
{
    [Serializable]
    public class NotAuthorizedMIPException : MIPException
    {
        public NotAuthorizedMIPException(string message)
            : base(message)
        {
        }

        public NotAuthorizedMIPException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
