using Telvonex.OptimizerCommon.Util.Service;

namespace Telvonex.BodyWornCamera.Service
{
    /// <summary>
    /// The IPC channel between the service (server) and the manager (client) for IServiceControl.
    /// </summary>
    public class ServiceControlIpcCommunicator : IpcCommunicator<IServiceControl, ServiceControlRemoteObjectImpl>
    {
        private const string Port = "BodyWornCameraServiceControl";

        public ServiceControlIpcCommunicator()
            : base(Port)
        {
        }
    }
}
