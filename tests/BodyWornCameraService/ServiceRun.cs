using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.Remoting.Channels;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using Microsoft.Win32;
using Telvonex.BodyWornCamera;
using Telvonex.BodyWornCamera.Service;
using Telvonex.BodyWornCamera.Util;
using Telvonex.OptimizerCommon.Util.Service;
using Xunit;

namespace Telvonex.Tests.BodyWornCameraService
{
    /// <summary>
    /// The service as the README starts it: MONO_IOMAP=all mono-service -l:LOCKFILE BodyWornCameraService.exe
    /// (its Release build), logging to a file of the test's, with the VMS stand-in's user; controlled
    /// over IPC as the manager does.
    /// </summary>
    internal sealed class ServiceRun : IDisposable
    {
        public const string VmsPassword = "secret";
        public static readonly string Exe = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(ServiceRun).Assembly.Location),
            "..", "..", "..", "..", "006_Telvonex", "bin", "Release", "net48", "BodyWornCameraService.exe"));
        public static readonly string ConnectionFile = Constants.ApplicationDataDirectory + @"\connection.xml";

        private readonly string folder = ProgramRunner.TempFolder();
        private int pid;

        /// <param name="launcher">A program that runs the mono-service command line it is given; null runs mono-service itself.</param>
        public ServiceRun(string vmsPassword = VmsPassword, string vmsServer = null, string launcher = null)
        {
            LogFile = Path.Combine(folder, "service.log");
            using (var key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Telvonex Communications\Logging\BodyWornCameraService"))
            {
                key.SetValue("LogFile", LogFile);
                key.SetValue("Enable", 1);
            }

            // Telemetry stays off: no run may reach an outside address.
            using (var key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Telvonex Communications\TELVONEX Optimizer for Milestone XProtect"))
            {
                key.SetValue("UsageDataCollection", 0);
            }

            var lockFile = Path.Combine(folder, "service.lock");
            var arguments = $"-l:{lockFile} -d:{folder} \"{Exe}\"";
            var info = launcher == null
                ? new ProcessStartInfo("mono-service", arguments) { UseShellExecute = false }
                : new ProcessStartInfo(launcher, "mono-service " + arguments) { UseShellExecute = false };
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            info.EnvironmentVariables["VMS_USER"] = "admin";
            info.EnvironmentVariables["VMS_PASSWORD"] = vmsPassword;
            if (vmsServer != null)
            {
                info.EnvironmentVariables["VMS_SERVER"] = vmsServer;
            }
            Process.Start(info).WaitForExit();
            Until(() => File.Exists(lockFile) && int.TryParse(File.ReadAllText(lockFile).Trim(), out pid), "service started");
            Control = ConnectClient();
            Until(() => Log.Contains("Communication channel initialized"), "IPC server up");
        }

        /// <summary>Deletes one of the service's data files; the data folder may be missing.</summary>
        public static void Forget(string file)
        {
            if (File.Exists(file))
            {
                File.Delete(file);
            }
        }

        public string LogFile { get; }

        public string Log => File.Exists(LogFile) ? File.ReadAllText(LogFile) : string.Empty;

        public IServiceControl Control { get; }

        /// <summary>mono-service's process is no child of the test: its /proc entry tells.</summary>
        public bool IsRunning => pid != 0 && Directory.Exists("/proc/" + pid);

        /// <summary>SIGTERM, as mono-service is stopped.</summary>
        public void Stop()
        {
            if (IsRunning)
            {
                Process.Start("kill", pid.ToString()).WaitForExit();
                Until(() => !IsRunning, "service stopped", 40);
            }
        }

        public void Dispose()
        {
            Stop();
            UnregisterClientChannel();
        }

        public static void Until(Func<bool> condition, string what, int seconds = 20)
        {
            var end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "timed out: " + what);
                Thread.Sleep(200);
            }
        }

        /// <summary>
        /// Each IpcCommunicator type registers its client channel once, under its own name, and
        /// remembers it: another test's channel is taken down and ours registered anew.
        /// </summary>
        private static IServiceControl ConnectClient()
        {
            UnregisterClientChannel();
            typeof(IpcCommunicator<IServiceControl, ServiceControlRemoteObjectImpl>)
                .GetField("clientChannel", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)
                .SetValue(null, null);
            return new ServiceControlIpcCommunicator().SetupClient();
        }

        private static void UnregisterClientChannel()
        {
            var channel = ChannelServices.GetChannel($"IpcCommunicatorClient_{typeof(IServiceControl).FullName}_{typeof(ServiceControlRemoteObjectImpl).FullName}");
            if (channel != null)
            {
                ChannelServices.UnregisterChannel(channel);
            }
        }

        /// <summary>The HTTPS port's certificate, bound from the store as the manager's bind-cert does.</summary>
        public static void BindCertificate()
        {
            var certificate = UserStoreCertificate.Create();
            new SslCertificatePortBindingService(Constants.PublicPort).Bind(certificate.Thumbprint);
            using (var store = new X509Store(StoreName.My, StoreLocation.CurrentUser))
            {
                store.Open(OpenFlags.ReadWrite);
                store.Remove(certificate);
            }
        }
    }
}
