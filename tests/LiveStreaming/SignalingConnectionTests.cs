/*
 * Tests the signaling connection of a service running in its own process, driven over IPC through
 * run.Control. The first test walks the refusals (plain http address, wrong password, untrusted
 * certificate) and then a successful connect, checking that only success writes the stored
 * connection file. The second test restarts the service three times against one server to show
 * that a stored connection reconnects after VMS login, that a disconnect survives a restart, and
 * that the stored password is kept. User, Password, SignalConnectionFile and Connection are public
 * so LiveSessionTests reuses them.
 */
using System.IO;
using Telvonex.BodyWornCamera;
using Telvonex.BodyWornCamera.Service.ConnectionInfo;
using Telvonex.Tests.BodyWornCameraService;
using Telvonex.Tests.OptimizerCommon;
using Xunit;

namespace Telvonex.Tests.LiveStreaming
{
    /// <summary>
    /// The service under mono-service and the signaling server stand-in: the manager's connection
    /// setup over IPC, the reconnect after a restart and the disconnect.
    /// </summary>
    public class SignalingConnectionTests
    {
        public const string User = "operator";
        public const string Password = "live-secret";
        /// <summary>
        /// The file where the service stores a successful signaling connection; tests clear it
        /// before and after use.
        /// </summary>
        public static readonly string SignalConnectionFile = Constants.ApplicationDataDirectory + @"\signal_connection.xml";

        [Fact]
        public void ConnectOverIpcKeepsOnlyASuccessfulConnectionAndNamesEachRefusal()
        {
            ServiceRun.Forget(SignalConnectionFile);
            var folder = ProgramRunner.TempFolder();
            using (var server = new SignalingServerStandIn.SignalingServer(0, User, Password, folder))
            using (var run = new ServiceRun())
            {
                var address = "https://127.0.0.1:" + server.Port;
                // An http address is refused as an invalid server address even with the right
                // password and key, so only https addresses get further.
                Assert.Equal(LoginResult.InvalidServerAddress, run.Control.ConnectSignalingServer(Connection("http://127.0.0.1:" + server.Port, Password, server.PublicKey)).Result);
                Assert.Equal(LoginResult.InvalidCredentials, run.Control.ConnectSignalingServer(Connection(address, "wrong", server.PublicKey)).Result);

                // A self-signed certificate whose key the user has not trusted: its information comes back.
                var untrusted = run.Control.ConnectSignalingServer(Connection(address, Password, null));
                Assert.Equal(LoginResult.UntrustedCertificate, untrusted.Result);
                Assert.Equal(server.PublicKey, untrusted.CertificateInfo.PublicKeyString);
                // No refusal so far may have stored a connection.
                Assert.False(File.Exists(SignalConnectionFile));

                // Retrying with the key returned in the certificate information is accepted and is
                // the first call that writes the connection file.
                Assert.Equal(LoginResult.Success, run.Control.ConnectSignalingServer(Connection(address, Password, untrusted.CertificateInfo.PublicKeyString)).Result);
                Assert.True(File.Exists(SignalConnectionFile));
                Assert.True(run.Control.IsSignalingServerConnected);
                Assert.Equal(address, run.Control.SignalingServerConnectionInfo.ServerAddress);
                // Connected is reported before the event subscription is seen on the server, so
                // the test waits for it.
                ServiceRun.Until(() => server.Subscribers == 1, "event subscription");
                run.Control.DisconnectSignalingServer();
            }

            ServiceRun.Forget(SignalConnectionFile);
        }

        [Fact]
        public void AfterARestartAndVmsLoginItReconnectsUnlessDisconnectedAndADisconnectKeepsThePassword()
        {
            ServiceRun.Forget(SignalConnectionFile);
            // The VMS connection file is cleared too, because the later runs must log in to the
            // VMS only from what the first run stores.
            ServiceRun.Forget(ServiceRun.ConnectionFile);
            var folder = ProgramRunner.TempFolder();
            using (var server = new SignalingServerStandIn.SignalingServer(0, User, Password, folder))
            {
                var address = "https://127.0.0.1:" + server.Port;
                using (var run = new ServiceRun())
                {
                    Assert.Equal(LoginResult.Success, run.Control.Login(new XProtectConnectionInfo(Vms.Server.ToString(), "admin", ServiceRun.VmsPassword, "", true)).Result);
                    Assert.Equal(LoginResult.Success, run.Control.ConnectSignalingServer(Connection(address, Password, server.PublicKey)).Result);
                }

                // A subscriber count of zero shows the first service process has released its
                // event stream before the next one starts.
                ServiceRun.Until(() => server.Subscribers == 0, "first service gone");
                using (var run = new ServiceRun())
                {
                    ServiceRun.Until(() => run.Control.IsVmsConnected, "VMS login from the stored connection");
                    // Reconnection is checked both on the service side and by the server seeing
                    // one subscriber again.
                    ServiceRun.Until(() => run.Control.IsSignalingServerConnected && server.Subscribers == 1, "reconnected with the stored connection", 40);

                    run.Control.DisconnectSignalingServer();

                    Assert.False(run.Control.IsSignalingServerConnected);
                    ServiceRun.Until(() => server.Subscribers == 0, "event stream closed");
                    // After the disconnect the stored connection keeps its address, and its
                    // password still decrypts to the original through StringProtector(true).
                    var stored = run.Control.SignalingServerConnectionInfo;
                    Assert.Equal(address, stored.ServerAddress);
                    Assert.Equal(Password, new Telvonex.OptimizerCommon.Util.StringProtector(true).Unprotect(stored.EncPassword));
                }

                // The disconnected connection stays disconnected after a restart, until it is connected again.
                using (var run = new ServiceRun())
                {
                    ServiceRun.Until(() => run.Control.IsVmsConnected, "VMS login from the stored connection");
                    // Waits three seconds after VMS login to give an automatic reconnect the
                    // chance to happen, which the next two asserts rule out.
                    System.Threading.Thread.Sleep(3000);
                    Assert.False(run.Control.IsSignalingServerConnected);
                    Assert.Equal(0, server.Subscribers);
                    // An explicit connect works again from the disconnected state.
                    Assert.Equal(LoginResult.Success, run.Control.ConnectSignalingServer(Connection(address, Password, server.PublicKey)).Result);
                    Assert.True(run.Control.IsSignalingServerConnected);
                }
            }

            ServiceRun.Forget(SignalConnectionFile);
            ServiceRun.Forget(ServiceRun.ConnectionFile);
        }

        /// <summary>
        /// Builds connection info with the fixed user, the given address, password and trusted
        /// public key; a null key leaves the certificate untrusted.
        /// </summary>
        public static NetworkDeviceConnectionInfo Connection(string address, string password, string publicKey)
        {
            return new NetworkDeviceConnectionInfo(true, address, User, password, publicKey);
        }
    }
}
