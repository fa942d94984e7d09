/*
 * Asynchronously fetches the well-known URI configuration. The call takes no arguments and no
 * cancellation token.
 */
using System.Collections.Concurrent;
using System.Net.Http;
using System.Threading.Tasks;
using VideoOS.Platform;

namespace Telvonex.OptimizerCommon.SystemControl.Communication.ServiceDiscovery
{
    internal interface IWellKnownUriService
    {
        Task<WellKnownUriConfiguration> GetConfigurationAsync();
    }
}
