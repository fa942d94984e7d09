/*
 * Contract for controlling the service: reading its state, connection status and capabilities, and
 * reading or replacing its settings. It also logs in to the VMS, connects or disconnects the
 * signaling server, restarts the HTTP listener and sends dev commands.
 */
using Telvonex.BodyWornCamera.Service.ConnectionInfo;
using Telvonex.BodyWornCamera.Service.Dev;

namespace Telvonex.BodyWornCamera.Service
{
    public interface IServiceControl
    {
        ServiceState State { get; }

        bool IsVmsConnected { get; }

        bool IsSignalingServerConnected { get; }

        VmsConnectionInfo VmsConnectionInfo { get; }

        NetworkDeviceConnectionInfo SignalingServerConnectionInfo { get; }

        ServiceCapabilities ServiceCapabilities { get; }

        ServiceSettings ServiceSettings { get; set; }

        LoginInfo ConnectSignalingServer(NetworkDeviceConnectionInfo connectionInfo);

        void DisconnectSignalingServer();

        LoginInfo Login(VmsConnectionInfo vmsConnectionInfo);

        void RestartHttpListener();

        void SendDevCommand(DevCommand command);
    }
}
