/*
 * Error kinds for Swift handling, covering sources, devices, transfer, disk space, clock sync and
 * corrupt recordings.
 */
namespace Telvonex.BodyWornCameraService.Swift
{
    public enum SwiftError
    {
        None,

        SourceManagementError,

        DeviceNotFound,

        TransferError,

        LowDiskSpaceError,

        ClockSyncError,

        CorruptRecordingError
    }
}
