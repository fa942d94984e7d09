/*
 * Asynchronously lists ApplicationInfo records. The Status and LicenseStatus enums give run and
 * license states, and each EnumMember value spells its member name, so the serialized text matches
 * the names.
 */
using Telvonex.OptimizerCommon.Network;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using VideoOS.Platform;

namespace Telvonex.OptimizerCommon.Vapix.Applications
{
    internal interface IApplicationManagementService
    {
        Task<IEnumerable<ApplicationInfo>> ListAsync(CancellationToken ct = default);
    }

    public enum Status
    {
        [EnumMember(Value = "Running")]
        Running,

        [EnumMember(Value = "Stopped")]
        Stopped,

        [EnumMember(Value = "Idle")]
        Idle,
    }

    /// <summary>
    /// None comes last here, at 4, so it is not the default. default(LicenseStatus) is Valid.
    /// </summary>
    public enum LicenseStatus
    {
        [EnumMember(Value = "Valid")]
        Valid,

        [EnumMember(Value = "Invalid")]
        Invalid,

        [EnumMember(Value = "Missing")]
        Missing,

        [EnumMember(Value = "Custom")]
        Custom,

        [EnumMember(Value = "None")]
        None,
    }
}
