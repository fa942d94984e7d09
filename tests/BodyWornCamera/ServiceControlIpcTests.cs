using System.Diagnostics;
using System.Runtime.Remoting.Channels;
using Telvonex.BodyWornCamera;
using Telvonex.BodyWornCamera.Service;
using Telvonex.BodyWornCamera.Service.ConnectionInfo;
using Telvonex.Tests.ServicePeer;
using Xunit;

namespace Telvonex.Tests.BodyWornCamera
{
    public class ServiceControlIpcTests
    {
        [Fact]
        public void ManagerReadsStateAndSignsInThroughTheServiceProcess()
        {
            var info = new ProcessStartInfo("mono", "\"" + typeof(PeerService).Assembly.Location + "\"")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            using (var service = Process.Start(info))
            {
                try
                {
                    Assert.Equal("ready", service.StandardOutput.ReadLine());
                    // Each IpcCommunicator type registers its own client channel under the one
                    // name "ipc"; another test's client channel is taken down first.
                    UnregisterClientChannel();
                    var control = new ServiceControlIpcCommunicator().SetupClient();

                    var state = control.State;
                    Assert.Equal(new ServiceState(new ServiceState("Transfer error", "Retrying", "Transfer error", true), true), state);
                    Assert.Equal(ServiceStatus.Failed, state.ServiceStatus);
                    Assert.True(state.IsTransferring && state.SuppressNotification);
                    Assert.NotEqual(new ServiceState(ServiceStatus.Ready), state);
                    Assert.Equal(ServiceCapabilities.RetentionTimeConfiguration, control.ServiceCapabilities);

                    Assert.Equal(LoginResult.InvalidCredentials, control.Login(new XProtectConnectionInfo("http://vms", "admin", "wrong", "", true)).Result);
                    Assert.Equal(LoginResult.Success, control.Login(new XProtectConnectionInfo("http://vms", "admin", "secret", "DOMAIN", true)).Result);
                    var vms = Assert.IsType<XProtectConnectionInfo>(control.VmsConnectionInfo);
                    Assert.Equal("http://vms", vms.ServerAddress);
                    Assert.Equal("DOMAIN", vms.Domain);
                    Assert.False(vms.IsValidCredential);

                    var untrusted = control.ConnectSignalingServer(new NetworkDeviceConnectionInfo(true, "https://127.0.0.1:8443", "user", "pw", null));
                    Assert.Equal(LoginResult.UntrustedCertificate, untrusted.Result);
                    Assert.Equal("CN=signaling, O=Test", untrusted.CertificateInfo.Subject);
                    Assert.Equal(LoginResult.Success, control.ConnectSignalingServer(new NetworkDeviceConnectionInfo(true, "https://127.0.0.1:8443", "user", "pw", "3082010A")).Result);
                    var signaling = control.SignalingServerConnectionInfo;
                    Assert.True(signaling.IsEnabled && signaling.IsValidCredential);
                    Assert.Equal(8443, signaling.ServerAddressUri.Port);
                    Assert.Equal("3082010A", signaling.TrustedCertificatePublicKey);
                }
                finally
                {
                    UnregisterClientChannel();
                    service.StandardInput.Close();
                    service.WaitForExit(10000);
                }
            }
        }

        private static void UnregisterClientChannel()
        {
            var channel = ChannelServices.GetChannel("ipc");
            if (channel != null)
            {
                ChannelServices.UnregisterChannel(channel);
            }
        }
    }
}
