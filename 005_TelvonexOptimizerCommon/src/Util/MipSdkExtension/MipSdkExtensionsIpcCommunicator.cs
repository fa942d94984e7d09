/*
 * Binds the generic IPC communicator to the extensions interface and its forwarding remote object;
 * the port string names the channel.
 */
using Telvonex.MipSdkExtensions.Definitions;

namespace Telvonex.OptimizerCommon.Util.MipSdkExtension
{
    public class MipSdkExtensionsIpcCommunicator : Service.IpcCommunicator<IMipSdkExtensions, MipSdkExtensionsRemoteObjectImpl>
    {
        public MipSdkExtensionsIpcCommunicator(string port)
            : base(port)
        {
        }
    }
}
