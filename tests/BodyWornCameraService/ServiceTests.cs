/*
 * Starts the body-worn camera service out of process under mono-service through ServiceRun, then
 * drives it over IPC and over its HTTPS port. The tests cover login and the stored connection,
 * retries against a server that does not answer, restarting the listener, stopping on SIGTERM and
 * the worker's cleanup of old offloaded recordings. The connection and settings files outlive each
 * ServiceRun, so a later start in the same test sees what an earlier one saved. Each test
 * therefore clears those files first or afterwards, and it polls the log or the IPC state with
 * ServiceRun.Until because the service acts on its own threads.
 */
using System;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using Telvonex.BodyWornCamera;
using Telvonex.BodyWornCamera.Service;
using Telvonex.BodyWornCamera.Service.ConnectionInfo;
using Telvonex.Tests.OptimizerCommon;
using Xunit;

namespace Telvonex.Tests.BodyWornCameraService
{
    public class ServiceTests
    {
        /// <summary>
        /// The same string is sent at login and later compared with the ServerAddress that the
        /// service stores.
        /// </summary>
        private static readonly string VmsAddress = Vms.Server.ToString();

        [Fact]
        public void UnderMonoServiceItLogsInServesItsListenersAndStopsOnTerm()
        {
            // With no stored connection the service starts without logging in, so the login below
            // comes only from Control.
            ServiceRun.Forget(ServiceRun.ConnectionFile);
            // The certificate is bound to the public port before the service starts, so its HTTPS
            // listener can answer Authenticate.
            ServiceRun.BindCertificate();
            using (var run = new ServiceRun())
            {
                Assert.Equal(LoginResult.Success, run.Control.Login(new XProtectConnectionInfo(VmsAddress, "admin", ServiceRun.VmsPassword, "", true)).Result);
                // Ready comes some time after Login returns, so it is polled rather than asserted
                // once.
                ServiceRun.Until(() => run.Control.State.ServiceStatus == ServiceStatus.Ready, "Ready");
                Assert.True(run.Control.IsVmsConnected);
                Assert.Equal(HttpStatusCode.OK, Authenticate());
                // A second Authenticate after the restart shows the listener serves again on the
                // same port.
                run.Control.RestartHttpListener();
                Assert.Equal(HttpStatusCode.OK, Authenticate());
                // Main's logging and tracking: the service's own log file, telemetry off by its setting.
                Assert.Contains("Telemetry was disabled", run.Log);
                // The dev command's effect shows only in the log, so the log is polled for it.
                run.Control.SendDevCommand(Telvonex.BodyWornCamera.Service.Dev.DevCommand.StartRecordingFlush);
                ServiceRun.Until(() => run.Log.Contains("Flushing is: True"), "dev command");

                run.Stop();

                // The checks below look only at text logged from the start of shutdown; if that
                // text were absent, IndexOf would give -1 and Substring would throw.
                var stop = run.Log.Substring(run.Log.IndexOf("Stopping MainService", StringComparison.Ordinal));
                Assert.Contains("SWIFT service closed", stop);
                Assert.Contains("Disconnected", stop);
                Assert.Contains("MainService Stopped", stop);
                // After the stop nothing answers on the port, so GetResponse throws, and an IPC
                // call to the gone server throws too.
                Assert.Throws<WebException>(() => Authenticate());
                Assert.ThrowsAny<Exception>(() => run.Control.State);
            }
        }

        [Fact]
        public void LoginKeepsOnlyASuccessfulConnectionWhichTheNextStartUsesAndAWrongPasswordIsAnAuthenticationError()
        {
            ServiceRun.Forget(ServiceRun.ConnectionFile);
            using (var run = new ServiceRun())
            {
                Assert.Equal(ServiceStatus.NotReady, run.Control.State.ServiceStatus);
                // A wrong password gives InvalidCredentials and must leave no connection file
                // behind.
                Assert.Equal(LoginResult.InvalidCredentials, run.Control.Login(new XProtectConnectionInfo(VmsAddress, "admin", "wrong", "", true)).Result);
                Assert.False(File.Exists(ServiceRun.ConnectionFile));
                Assert.Equal(LoginResult.Success, run.Control.Login(new XProtectConnectionInfo(VmsAddress, "admin", ServiceRun.VmsPassword, "", true)).Result);
                Assert.True(File.Exists(ServiceRun.ConnectionFile));
                var stored = Assert.IsType<XProtectConnectionInfo>(run.Control.VmsConnectionInfo);
                Assert.Equal(VmsAddress, stored.ServerAddress);
                // The returned connection info keeps the address but an empty password.
                Assert.Equal(string.Empty, stored.Password);
            }

            // The second start logs in from connection.xml alone, with no Login call.
            using (var run = new ServiceRun())
            {
                ServiceRun.Until(() => run.Control.IsVmsConnected, "login from connection.xml");
            }

            // This start differs from the last only in the VMS_PASSWORD handed to the service, and
            // its login fails with the stored connection unchanged.
            using (var run = new ServiceRun(vmsPassword: "changed"))
            {
                ServiceRun.Until(() => run.Log.Contains("Invalid credentials"), "failed login");
                Assert.Equal(ServiceStatus.NotReady, run.Control.State.ServiceStatus);
                Assert.False(run.Control.IsVmsConnected);
            }
        }

        [Fact]
        public void AnUnreachableServerIsAConnectionErrorRetriedEveryThirtySeconds()
        {
            ServiceRun.Forget(ServiceRun.ConnectionFile);
            // This run only saves a successful connection, so the next start tries to log in by
            // itself.
            using (var run = new ServiceRun())
            {
                Assert.Equal(LoginResult.Success, run.Control.Login(new XProtectConnectionInfo(VmsAddress, "admin", ServiceRun.VmsPassword, "", true)).Result);
            }

            // VMS_SERVER points the service at an address where no server answers.
            using (var run = new ServiceRun(vmsServer: "127.0.0.1:9"))
            {
                ServiceRun.Until(() => run.Log.Contains("Server not found"), "first attempt");
                // A server that cannot be reached gives NoConnection, not the NotReady of a
                // refused login.
                Assert.Equal(ServiceStatus.NoConnection, run.Control.State.ServiceStatus);
                // The second "Server not found" has to appear within 40 seconds of the first,
                // which is how the retry is seen.
                ServiceRun.Until(() => Regex.Matches(run.Log, "Server not found").Count == 2, "second attempt", 40);
            }
        }

        [Fact]
        public void TheWorkerSamplesAndItsFirstDailyTickRemovesOffloadedRecordingsOlderThanTheRetention()
        {
            var offload = ProgramRunner.TempFolder();
            var old = Directory.CreateDirectory(Path.Combine(offload, Constants.RecordingFolderPrefix + "old")).FullName;
            var recent = Directory.CreateDirectory(Path.Combine(offload, Constants.RecordingFolderPrefix + "recent")).FullName;
            // With the retention set to 7 days below, a folder dated 8 days back is old enough to
            // be removed.
            Directory.SetCreationTime(old, DateTime.Now.AddDays(-8));
            // Mono reads the creation time from the folder's times on disk, the last write among them.
            Directory.SetLastWriteTime(old, DateTime.Now.AddDays(-8));
            var settingsService = new SystemSettingsService();
            var settings = settingsService.Load();
            settings.OffloadFolder = offload;
            settings.OffloadRetentionTimeDays = 7;
            // The settings are saved before the service starts so that it reads them at start-up.
            settingsService.Save(settings);
            try
            {
                using (var run = new ServiceRun())
                {
                    ServiceRun.Until(() => run.Log.Contains("ProcessorTime:"), "worker sampling");
                    // The first tick comes about a minute after the start.
                    ServiceRun.Until(() => !Directory.Exists(old), "old recording removed", 90);
                    // The recent folder, created just now, lies inside the retention and has to
                    // survive the tick.
                    Assert.True(Directory.Exists(recent));
                }
            }
            finally
            {
                // Deleting the settings file lets later tests start from the default settings
                // again.
                ServiceRun.Forget(Constants.SettingsFile);
            }
        }

        private static HttpStatusCode Authenticate()
        {
            var request = (HttpWebRequest)WebRequest.Create($"https://127.0.0.1:{Constants.PublicPort}/{Constants.BodyWornApiAuthPath}/");
            // The bound certificate is made by the test itself, so every certificate is accepted.
            request.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => true;
            request.Headers["X-Auth-Key"] = "secret";
            request.Timeout = 10000;
            // HttpWebRequest throws WebException for an error status or when nothing listens, so
            // this returns only on success.
            using (var response = (HttpWebResponse)request.GetResponse())
            {
                return response.StatusCode;
            }
        }
    }
}
