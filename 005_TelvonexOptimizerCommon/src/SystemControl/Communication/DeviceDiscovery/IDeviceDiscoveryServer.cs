using System;

namespace Telvonex.OptimizerCommon.SystemControl.Communication.DeviceDiscovery
{
    /// <summary>
    /// Answers device discovery requests of <see cref="DeviceDiscoveryClient"/> until disposed.
    /// </summary>
    public interface IDeviceDiscoveryServer : IDisposable
    {
    }
}
