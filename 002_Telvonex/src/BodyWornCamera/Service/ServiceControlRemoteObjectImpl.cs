/*
 * Serves IServiceControl over IPC as a MarshalByRefObject, so client calls run in the service
 * process on this object. Each member reads ServiceControlIpcCommunicator.ServerImplementation at
 * the time of the call instead of keeping it, so that implementation must be set before the first
 * remote call arrives and may be replaced later. Connection info and settings objects cross the
 * process boundary, so their types are marked Serializable.
 */
using System;
using Telvonex.BodyWornCamera.Service.ConnectionInfo;
using Telvonex.BodyWornCamera.Service.Dev;

namespace Telvonex.BodyWornCamera.Service
{
    /// <summary>
    /// The remoting object of the service control channel: it hands every call to the service's
    /// own implementation.
    /// </summary>
    public class ServiceControlRemoteObjectImpl : MarshalByRefObject, IServiceControl
    {
        /// <summary>
        /// Each property read is a separate remote call, so a client that reads several gets values
        /// taken at different moments.
        /// </summary>
        public ServiceState State => ServiceControlIpcCommunicator.ServerImplementation.State;

        public bool IsVmsConnected => ServiceControlIpcCommunicator.ServerImplementation.IsVmsConnected;

        public bool IsSignalingServerConnected => ServiceControlIpcCommunicator.ServerImplementation.IsSignalingServerConnected;

        public VmsConnectionInfo VmsConnectionInfo => ServiceControlIpcCommunicator.ServerImplementation.VmsConnectionInfo;

        public NetworkDeviceConnectionInfo SignalingServerConnectionInfo => ServiceControlIpcCommunicator.ServerImplementation.SignalingServerConnectionInfo;

        public ServiceCapabilities ServiceCapabilities => ServiceControlIpcCommunicator.ServerImplementation.ServiceCapabilities;

        public ServiceSettings ServiceSettings
        {
            get => ServiceControlIpcCommunicator.ServerImplementation.ServiceSettings;
            // The setter passes the client's settings object on to the service implementation.
            set => ServiceControlIpcCommunicator.ServerImplementation.ServiceSettings = value;
        }

        public LoginInfo ConnectSignalingServer(NetworkDeviceConnectionInfo connectionInfo) =>
            ServiceControlIpcCommunicator.ServerImplementation.ConnectSignalingServer(connectionInfo);

        public void DisconnectSignalingServer() => ServiceControlIpcCommunicator.ServerImplementation.DisconnectSignalingServer();

        public LoginInfo Login(VmsConnectionInfo vmsConnectionInfo) => ServiceControlIpcCommunicator.ServerImplementation.Login(vmsConnectionInfo);

        public void RestartHttpListener() => ServiceControlIpcCommunicator.ServerImplementation.RestartHttpListener();

        public void SendDevCommand(DevCommand command) => ServiceControlIpcCommunicator.ServerImplementation.SendDevCommand(command);

        /// <summary>
        /// The object lives as long as the service.
        /// </summary>
        public override object InitializeLifetimeService() => null;
    }
}
