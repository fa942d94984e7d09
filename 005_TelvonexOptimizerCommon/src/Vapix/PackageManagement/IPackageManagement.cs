/*
 * Asynchronously lists PackageInfo records. State gives a package's state, and its EnumMember
 * values are lowercase, so the serialized text differs from the member names: Active is written as
 * active.
 */
using Telvonex.OptimizerCommon.Network;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;

namespace Telvonex.OptimizerCommon.Vapix.PackageManagement
{
    internal interface IPackageManagement
    {
        Task<IEnumerable<PackageInfo>> ListAsync(CancellationToken ct = default);
    }

    public enum State
    {
        [EnumMember(Value = "active")]
        Active,

        [EnumMember(Value = "inactive")]
        Inactive,

        [EnumMember(Value = "failed")]
        Failed,
    }
}
