/*
 * Device health values, plus a service that returns states for a device list, with refreshStates
 * defaulting to true.
 */
using System.Collections.Generic;
using VideoOS.Platform;

namespace Telvonex.OptimizerCommon.Util.DeviceState
{
    public enum DeviceStatus
    {
        OK,
        NotResponding,
        Unknown
    }

    public interface IDeviceStateService
    {
        List<DeviceState> GetStates(IList<Device> deviceList, bool refreshStates = true);
    }
}
