/*
 * Searches for devices through an endpoint, given either as a known endpoint or as an FQID,
 * filtered by text. Results arrive through the NewDeviceInfo event, since the Task carries no
 * value.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using VideoOS.Platform;

namespace Telvonex.OptimizerCommon.SystemControl.Communication.DeviceDiscovery
{
    public interface IDeviceDiscoveryClient
    {
        Task SearchAsync(KnownEndpoint knownEndpoint, string filterText, CancellationToken ct = default);
        Task SearchAsync(FQID endPoint, string filterText, CancellationToken ct = default);

        event EventHandler<NewDeviceInfoEventArgs> NewDeviceInfo;
    }
}
