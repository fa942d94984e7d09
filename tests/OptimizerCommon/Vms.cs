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
        public static readonly Uri Server = new Uri("http://127.0.0.1:8081/");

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
