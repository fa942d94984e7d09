/*
 * Stores network device connection info. Callers can check availability first, and they choose
 * whether Load decrypts the password.
 */
using Telvonex.BodyWornCamera.Service.ConnectionInfo;

namespace Telvonex.BodyWornCameraService.Persistence
{
    internal interface INetworkDeviceConnectionInfoStore
    {
        bool IsConnectionInfoAvailable { get; }

        NetworkDeviceConnectionInfo Load(bool decryptPassword);

        void Save(NetworkDeviceConnectionInfo connectionInfo);
    }
}
