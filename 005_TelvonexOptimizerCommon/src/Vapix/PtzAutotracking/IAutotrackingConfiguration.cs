/*
 * Controls PTZ autotracking: it checks support, picks a target by integer id, and reads or sets
 * whether tracking is on. Only IsSupportedAsync requires a cancellation token.
 */
using Telvonex.OptimizerCommon.Network;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Telvonex.OptimizerCommon.Vapix.PtzAutotracking
{
    public interface IAutotrackingConfiguration
    {
        Task<bool> IsSupportedAsync(CancellationToken ct);
        Task SetTargetAsync(int targetId, CancellationToken ct = default);
        Task<bool> GetStateAsync(CancellationToken ct = default);
        Task SetStateAsync(bool enable, CancellationToken ct = default);
    }
}
