/*
 * Asks a device, through its IDeviceDriver, whether an API id is supported, optionally within a
 * minimum and maximum version given as strings.
 */
using Telvonex.OptimizerCommon.Network;
using System.Threading;
using System.Threading.Tasks;

namespace Telvonex.OptimizerCommon.Vapix.ApiDiscovery
{
    public interface IApiDiscoveryService
    {
        IDeviceDriver DeviceDriver { get; }

        Task<bool> GetApiSupportAsync(string apiId, string minVersion = null, string maxVersion = null, CancellationToken ct = default);
    }
}
