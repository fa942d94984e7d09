/*
 * Serves a fixed IServiceControl implementation over ServiceControlIpcCommunicator, or, with
 * "client", connects to it and prints one line per call. PeerService keeps two pieces of state,
 * the VMS and signaling connection infos. Login and ConnectSignalingServer replace them, and the
 * properties the client reads afterwards are computed from them. The service must be set up before
 * a client starts. It stays up until its standard input closes.
 */
using System;
using Telvonex.BodyWornCamera;
using Telvonex.BodyWornCamera.Network;
using Telvonex.BodyWornCamera.Service;
using Telvonex.BodyWornCamera.Service.ConnectionInfo;
using Telvonex.BodyWornCamera.Service.Dev;

namespace Telvonex.Tests.ServicePeer
{
    /// <summary>
    /// A service as the manager sees it over IPC: it reports a failed, transferring state, accepts
    /// the VMS login with the password "secret" and keeps it without the password, and trusts a
    /// signaling server only once its public key is given.
    /// </summary>
    public class PeerService : IServiceControl
    {
        /// <summary>
        /// Replaced only by a successful Login; IsVmsConnected is computed from its ServerAddress
        /// on each read.
        /// </summary>
        private XProtectConnectionInfo vmsConnectionInfo = new XProtectConnectionInfo();
        /// <summary>
        /// Replaced by a successful ConnectSignalingServer and by the disabled copy that
        /// DisconnectSignalingServer makes; IsSignalingServerConnected reads its IsEnabled.
        /// </summary>
        private NetworkDeviceConnectionInfo signalingServerConnectionInfo = new NetworkDeviceConnectionInfo("https://0.0.0.0");

        /// <summary>
        /// Builds a new object on each read: an error state with isRecovering true, wrapped with
        /// streaming true. The client's expected line shows the wrapper keeps the inner status and
        /// texts.
        /// </summary>
        public ServiceState State => new ServiceState(new ServiceState("Transfer error", "Retrying", "Transfer error", isRecovering: true), streaming: true);

        public bool IsVmsConnected => !string.IsNullOrEmpty(vmsConnectionInfo.ServerAddress);

        public bool IsSignalingServerConnected => signalingServerConnectionInfo.IsEnabled;

        public VmsConnectionInfo VmsConnectionInfo => vmsConnectionInfo;

        public NetworkDeviceConnectionInfo SignalingServerConnectionInfo => signalingServerConnectionInfo;

        /// <summary>
        /// A single flag, which the client prints as "RetentionTimeConfiguration".
        /// </summary>
        public ServiceCapabilities ServiceCapabilities => ServiceCapabilities.RetentionTimeConfiguration;

        public ServiceSettings ServiceSettings { get; set; }

        public LoginInfo ConnectSignalingServer(NetworkDeviceConnectionInfo connectionInfo)
        {
            // With no public key given, the attempt is refused and the stored info is left as it
            // was. The certificate's subject and key are returned so the caller can retry with
            // that key, as RunClient does.
            if (string.IsNullOrEmpty(connectionInfo.TrustedCertificatePublicKey))
            {
                return new LoginInfo(LoginResult.UntrustedCertificate, new CertificateInfo("CN=signaling, O=Test", "3082010A"));
            }

            // Stores the caller's object as given, so port 8443 and the key read back by the
            // client come from this call.
            signalingServerConnectionInfo = connectionInfo;
            return new LoginInfo(LoginResult.Success);
        }

        public void DisconnectSignalingServer()
        {
            var info = signalingServerConnectionInfo;
            // A copy that differs only in IsEnabled being false: the address, user, encrypted
            // password and key stay, while IsSignalingServerConnected turns false.
            signalingServerConnectionInfo = new NetworkDeviceConnectionInfo(false, info.ServerAddress, info.UserName, info.EncPassword, info.TrustedCertificatePublicKey);
        }

        public LoginInfo Login(VmsConnectionInfo connectionInfo)
        {
            // Any VmsConnectionInfo that is not an XProtectConnectionInfo, or whose password is
            // not "secret", is refused and leaves the stored info unchanged.
            if (!(connectionInfo is XProtectConnectionInfo xProtect) || xProtect.Password != "secret")
            {
                return new LoginInfo(LoginResult.InvalidCredentials);
            }

            // Keeps everything but the password, which becomes an empty string; the client then
            // reads IsValidCredential as False.
            vmsConnectionInfo = new XProtectConnectionInfo(xProtect.ServerAddress, xProtect.UserName, string.Empty, xProtect.Domain, xProtect.BasicAuthentication);
            return new LoginInfo(LoginResult.Success);
        }

        public void RestartHttpListener()
        {
        }

        public void SendDevCommand(DevCommand command)
        {
        }
    }

    /// <summary>
    /// Serves IServiceControl until its standard input closes; with "client", calls the service as
    /// the manager does and prints what it gets, a line per call.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            // Only a first argument of exactly "client" selects client mode; no arguments or any
            // other value serve.
            if (args.Length > 0 && args[0] == "client")
            {
                RunClient();
                return;
            }

            var communicator = new ServiceControlIpcCommunicator();
            communicator.SetupServer(new PeerService());
            // Printed only after SetupServer returns, which is the moment the test waits for.
            Console.WriteLine("ready");
            // Blocks for the life of the service; it returns only when the parent closes standard
            // input.
            Console.In.ReadToEnd();
            communicator.Close();
        }

        private static void RunClient()
        {
            // Every member read or called on control below goes over the IPC channel to the
            // service process.
            var control = new ServiceControlIpcCommunicator().SetupClient();
            var state = control.State;
            // Six pipe-separated fields, matching the first expected line.
            Console.WriteLine($"{state.ServiceStatus}|{state.ErrorCaption}|{state.ErrorDescription}|{state.ErrorTooltip}|{state.SuppressNotification}|{state.IsTransferring}");
            // Expected True: a state built the same way compares equal to the one that crossed the
            // channel.
            Console.WriteLine(state.Equals(new ServiceState(new ServiceState("Transfer error", "Retrying", "Transfer error", true), true)));
            // Expected False: a plain Ready state differs.
            Console.WriteLine(state.Equals(new ServiceState(ServiceStatus.Ready)));
            Console.WriteLine(control.ServiceCapabilities);
            // Wrong password, so InvalidCredentials; the stored VMS info stays as it was.
            Console.WriteLine(control.Login(new XProtectConnectionInfo("http://vms", "admin", "wrong", "", true)).Result);
            // "secret" succeeds and stores this info without the password.
            Console.WriteLine(control.Login(new XProtectConnectionInfo("http://vms", "admin", "secret", "DOMAIN", true)).Result);
            // The cast holds only if the info arrives as an XProtectConnectionInfo, so that its
            // Domain can be read.
            var vms = (XProtectConnectionInfo)control.VmsConnectionInfo;
            Console.WriteLine($"{vms.ServerAddress}|{vms.Domain}|{vms.IsValidCredential}");
            // A null key makes the service answer UntrustedCertificate together with the
            // certificate's subject.
            var untrusted = control.ConnectSignalingServer(new NetworkDeviceConnectionInfo(true, "https://127.0.0.1:8443", "user", "pw", null));
            Console.WriteLine($"{untrusted.Result}|{untrusted.CertificateInfo.Subject}");
            // The same request carrying the key the service reported now succeeds.
            Console.WriteLine(control.ConnectSignalingServer(new NetworkDeviceConnectionInfo(true, "https://127.0.0.1:8443", "user", "pw", "3082010A")).Result);
            var signaling = control.SignalingServerConnectionInfo;
            Console.WriteLine($"{signaling.IsEnabled}|{signaling.IsValidCredential}|{signaling.ServerAddressUri.Port}|{signaling.TrustedCertificatePublicKey}");
        }
    }
}
