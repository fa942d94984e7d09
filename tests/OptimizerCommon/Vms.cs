using System;
using VideoOS.Platform.Login;
using SdkEnvironment = VideoOS.Platform.SDK.Environment;

namespace Telvonex.Tests.OptimizerCommon
{
    /// <summary>
    /// Logs the test process in to the VMS stand-in as the program would, with the user and
    /// password that VMS_USER / VMS_PASSWORD name.
    /// </summary>
    internal static class Vms
    {
        public const string User = "operator";
        public const string Password = "secret";
        /// <summary>
        /// On a free port: the stand-in's identity provider serves on the management server's
        /// address, and other test runs on this machine may hold a fixed one.
        /// </summary>
        public static readonly Uri Server = new Uri("http://127.0.0.1:" + FreePort() + "/");

        private static int FreePort()
        {
            var probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            probe.Start();
            var port = ((System.Net.IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public static void Login()
        {
            Environment.SetEnvironmentVariable("VMS_USER", User);
            Environment.SetEnvironmentVariable("VMS_PASSWORD", Password);
            SdkEnvironment.Initialize();
            if (!SdkEnvironment.IsLoggedIn(Server))
            {
                SdkEnvironment.AddServer(false, Server, Util.BuildCredentialCache(Server, User, Password, "Basic"), false);
                SdkEnvironment.Login(Server, Guid.NewGuid(), "Tests", "1.0", "Telvonex", false);
            }
        }
    }
}
