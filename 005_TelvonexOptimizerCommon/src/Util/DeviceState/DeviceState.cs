/*
 * Plain container pairing a VideoOS.Platform Device with its DeviceStatus and a disabled flag.
 */
using VideoOS.Platform;

namespace Telvonex.OptimizerCommon.Util.DeviceState
{
    public class DeviceState 
    {
        public Device Device { get; set; }
        public DeviceStatus DeviceStatus { get; set; }

        public bool IsDisabled { get; set; }
    }
}
