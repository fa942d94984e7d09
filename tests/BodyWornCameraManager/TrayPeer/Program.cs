using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.ServiceProcess;
using Microsoft.Win32;
using Telvonex.BodyWornCamera;
using Telvonex.BodyWornCamera.Service;
using Telvonex.BodyWornCamera.Service.ConnectionInfo;
using Telvonex.BodyWornCamera.Service.Dev;

namespace Telvonex.Tests.TrayPeer
{
    /// <summary>
    /// The service as the tray sees it: not logged in to the VMS (a failure) until a login with the
    /// password "secret"; then ready. Tells on standard output when the tray restarts its listener.
    /// </summary>
    public class PeerService : IServiceControl
    {
        private XProtectConnectionInfo vmsConnectionInfo = new XProtectConnectionInfo();

        public ServiceState State => IsVmsConnected
            ? new ServiceState(ServiceStatus.Ready)
            : new ServiceState("Not logged in to the VMS", "The service has no VMS login. Open the connection setup.");

        public bool IsVmsConnected => !string.IsNullOrEmpty(vmsConnectionInfo.ServerAddress);

        public bool IsSignalingServerConnected => false;

        public VmsConnectionInfo VmsConnectionInfo => vmsConnectionInfo;

        public NetworkDeviceConnectionInfo SignalingServerConnectionInfo => new NetworkDeviceConnectionInfo("https://127.0.0.1:8443");

        public ServiceCapabilities ServiceCapabilities => ServiceCapabilities.RetentionTimeConfiguration;

        public ServiceSettings ServiceSettings { get; set; }

        public LoginInfo ConnectSignalingServer(NetworkDeviceConnectionInfo connectionInfo) => new LoginInfo(LoginResult.ServerNotFound);

        public void DisconnectSignalingServer()
        {
        }

        public LoginInfo Login(VmsConnectionInfo connectionInfo)
        {
            var xProtect = (XProtectConnectionInfo)connectionInfo;
            if (xProtect.Password != "secret")
            {
                return new LoginInfo(LoginResult.InvalidCredentials);
            }

            vmsConnectionInfo = new XProtectConnectionInfo(xProtect.ServerAddress, xProtect.UserName, string.Empty, xProtect.Domain, xProtect.BasicAuthentication);
            return new LoginInfo(LoginResult.Success);
        }

        public void RestartHttpListener()
        {
            Console.WriteLine("service: listener restarted");
        }

        public void SendDevCommand(DevCommand command)
        {
        }
    }

    /// <summary>The same service run by mono-service (the stand-in service control manager starts it).</summary>
    public class PeerWindowsService : ServiceBase
    {
        private readonly ServiceControlIpcCommunicator communicator = new ServiceControlIpcCommunicator();

        protected override void OnStart(string[] args) => communicator.SetupServer(new PeerService());

        protected override void OnStop()
        {
            communicator.Close();
            // The tray's open IPC connection would keep the process alive after the stop.
            System.Threading.ThreadPool.QueueUserWorkItem(state =>
            {
                System.Threading.Thread.Sleep(500);
                Environment.Exit(0);
            });
        }
    }

    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            switch (args[0])
            {
                case "service":
                    var communicator = new ServiceControlIpcCommunicator();
                    communicator.SetupServer(new PeerService());
                    Console.WriteLine("ready");
                    Console.In.ReadToEnd();
                    communicator.Close();
                    return 0;
                case "windows-service":
                    return RunWindowsService();
                default:
                    // "install": the service is installed (in the registry that MONO_REGISTRY_PATH names): this exe is its image.
                    using (var key = Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\Services\" + Constants.ServiceName))
                    {
                        key.SetValue("DisplayName", Constants.ServiceName);
                        key.SetValue("ImagePath", $"\"{Assembly.GetEntryAssembly().Location}\" windows-service");
                        key.SetValue("Start", 3);
                    }

                    return 0;
            }
        }

        // A method of its own: the tray's process loads the stand-in System.ServiceProcess, which has no ServiceBase.
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static int RunWindowsService()
        {
            ServiceBase.Run(new PeerWindowsService());
            return 0;
        }
    }
}
