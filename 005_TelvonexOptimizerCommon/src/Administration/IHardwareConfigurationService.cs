/*
 * Declares hardware operations on a camera, keyed by the camera's device id string, plus a check
 * on a device given by its FQID.
 */
using VideoOS.Platform;

namespace Telvonex.OptimizerCommon.Administration
{
    public interface IHardwareConfigurationService
    {
        bool IsTelvonexDevice(FQID deviceFqid);

        void DisableMotionDetection(string cameraDeviceId);

        void SetRelatedDevice(string cameraDeviceId, string relatedPath);

        string GetDeviceDriverId(string cameraDeviceId);
    }
}
