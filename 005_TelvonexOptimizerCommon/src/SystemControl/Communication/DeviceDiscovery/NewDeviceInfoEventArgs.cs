/*
 * Carries the device list from one discovery response part to NewDeviceInfo subscribers; the final
 * part's list can be empty.
 */
using System;
using System.Collections.Generic;

namespace Telvonex.OptimizerCommon.SystemControl.Communication.DeviceDiscovery
{
    public class NewDeviceInfoEventArgs : EventArgs
    {
        public NewDeviceInfoEventArgs(List<DeviceInfo> devices)
        {
            Devices = devices;
        }

        public List<DeviceInfo> Devices { get; }
    }
}
