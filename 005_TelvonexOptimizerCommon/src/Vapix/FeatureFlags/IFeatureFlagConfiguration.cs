/*
 * Checks support for feature flags, then reads or sets a flag by name. GetAsync returns a nullable
 * bool, so a flag may have no value.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Telvonex.OptimizerCommon.Vapix.FeatureFlags
{
    public interface IFeatureFlagConfiguration
    {
        Task<bool> IsSupportedAsync(CancellationToken ct = default);
        Task<bool?> GetAsync(string flagName, CancellationToken ct = default);
        Task SetAsync(string flagName, bool flagValue, CancellationToken ct = default);
    }
}
