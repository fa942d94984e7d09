using Telvonex.BodyWornCamera.Service.ConnectionInfo;

namespace Telvonex.BodyWornCamera.Service
{
    public delegate void ServiceStateChangedEventHandler(object sender, ServiceStateChangedEventArgs e);

    public enum ServiceStatus
    {
        Unknown,
        NotInstalled,
        Stopped,
        NoConnection,
        Starting,
        Stopping,
        Restarting,
        Initializing,
        NotReady,
        Ready,
        Error
    }

}
