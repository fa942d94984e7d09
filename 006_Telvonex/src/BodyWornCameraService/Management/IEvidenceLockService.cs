/*
 * Contract for evidence locks on a source's footage. It covers asking whether the server supports
 * locks, creating one for a time span with retention days and properties, and deleting all locks
 * of a source.
 */
using Telvonex.BodyWornCamera;
using Telvonex.BodyWornCamera.Recording;
using Telvonex.BodyWornCameraService.Persistence;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Telvonex.BodyWornCameraService.Management
{
    internal interface IEvidenceLockService
    {
        bool IsEvidenceLockSupported();
        Task CreateEvidenceLockAsync(SourceId sourceId, DateTime startTime, DateTime endTime, int retentionTimeDays, Category category, PropertyCollection propertyCollection, CancellationToken ct = default(CancellationToken));
        Task DeleteAllEvidenceLocksAsync(SourceId sourceId, CancellationToken ct = default(CancellationToken));
    }
}
