/*
 * Cleans up recording files according to the given system settings.
 */
using Telvonex.BodyWornCamera;

namespace Telvonex.BodyWornCameraService.Transfer
{
    internal interface IFileRecordingCleanupService
    {
        void CleanUp(SystemSettings systemSettings);
    }
}
