/*
 * Combinable bit flags, with each value a distinct power of two and None as zero.
 */
using System;
using System.Windows.Threading;

namespace Telvonex.OptimizerCommon.Network
{
    [Flags]
    public enum SecurityOptions
    {
        None = 0,
        ForceDigest = 1,
        ForceHttps = 2,
        ValidateCertificate = 4,
        ValidateHostname = 8
    }
}
