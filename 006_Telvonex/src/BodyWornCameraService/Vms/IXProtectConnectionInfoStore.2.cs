/*
 * Loads and saves XProtect connection info, with a flag that tells whether any is stored.
 */
using Telvonex.BodyWornCamera.Service.ConnectionInfo;

namespace Telvonex.BodyWornCameraService.Vms
{
    internal interface IXProtectConnectionInfoStore
    {
        bool IsConnectionInfoAvailable { get; }


        XProtectConnectionInfo Load();


        void Save(XProtectConnectionInfo xProtectConnectionInfo);
    }
}
