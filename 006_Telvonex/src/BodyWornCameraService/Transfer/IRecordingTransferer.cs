/*
 * Contract for moving a recording into the VMS. It checks whether the source is ready or tries to
 * activate it. It then transfers a media clip from a start time for the chosen media types and
 * writes metadata for the span from start to stop.
 */
using Telvonex.BodyWornCamera;
using Telvonex.BodyWornCamera.Recording;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Telvonex.BodyWornCameraService.Transfer
{
    internal interface IRecordingTransferer
    {
        Task<bool> IsSourceReadyAsync(SourceId sourceId, CancellationToken ct = default(CancellationToken));
        Task<bool> TryActivateSourceAsync(SourceId sourceId, CancellationToken ct = default(CancellationToken));
        Task TransferMediaClipAsync(SourceId sourceId, RecordingId recordingId, DateTime startTime, MediaTypeFlag mediaTypes, CancellationToken ct = default(CancellationToken));
        Task WriteMetadataAsync(SourceId sourceId, RecordingId recordingId, SystemMode systemMode, DateTime startTime, DateTime stopTime, PropertyCollection propertyCollection);
    }
}
