/*
 * Smaller flag set whose ForceDigest and ForceHttps bits match the Network enum.
 */
using System;

namespace Telvonex.OptimizerCommon.Util
{
    [Flags]
    public enum SecurityOptions
    {
        None = 0,
        ForceDigest = 1,
        ForceHttps = 2
    }
}
