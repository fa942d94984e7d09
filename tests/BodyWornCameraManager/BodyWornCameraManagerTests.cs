using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Telvonex.BodyWornCamera;
using Telvonex.BodyWornCamera.Util;
using Xunit;

namespace Telvonex.Tests.BodyWornCameraManager
{
    /// <summary>
    /// The manager's verbs run from its exe; its tray runs in TrayPeer (the tray's form and menu in a
    /// process of their own), which also stands in for the service over IPC. The Windows service
    /// control manager is not on these machines: the verbs follow the code to its error path, and
    /// the tray runs over the stand-in (stubs/ServiceControlManager, loaded with MONO_PATH), with a
    /// registry, IPC socket and service lock file of the test's own (MONO_REGISTRY_PATH, TMPDIR).
    /// </summary>
    public class BodyWornCameraManagerTests
    {
        // A command's failure is tracked; a debug build's tracker throws it again (exit 1), a release
        // build's does not (exit -1).
#if DEBUG
        private const int FailedExitCode = 1;
#else
        private const int FailedExitCode = 255;
#endif
        private const string LockFileName = "TELVONEX_Optimizer_Body_Worn_Extension.lock";
        private static readonly string Exe = typeof(Telvonex.BodyWornCameraManager.Program).Assembly.Location;
        private static readonly string TrayPeer = typeof(Telvonex.Tests.TrayPeer.Program).Assembly.Location;

        [Theory]
        [InlineData("start-service")]
        [InlineData("stop-service")]
        [InlineData("restart-service")]
        public void ServiceVerbsFailWithoutServiceControlManager(string verb)
        {
            AssertFailed(Run(Exe, null, null, verb), "NotImplementedException");
        }

        [Fact]
        public void BindCertBindsTheStoreCertificateToThePortAndClearCertRemovesIt()
        {
            const int port = 55872;
            var certificate = UserStoreCertificate.Create();
            var binding = new SslCertificatePortBindingService(port);
            try
            {
                var bind = Run(Exe, null, null, "bind-cert", port.ToString(), certificate.Thumbprint);
                Assert.True(bind.ExitCode == 0, bind.Output);
                Assert.Equal(certificate.Thumbprint, binding.CurrentCertificateHash);

                Assert.Equal(0, Run(Exe, null, null, "clear-cert", port.ToString()).ExitCode);
                Assert.Equal(string.Empty, binding.CurrentCertificateHash);

                AssertFailed(Run(Exe, null, null, "bind-cert", "https", certificate.Thumbprint), "FormatException");
                AssertFailed(Run(Exe, null, null, "clear-cert"), "IndexOutOfRangeException");
            }
            finally
            {
                binding.Clear();
                using (var store = new X509Store(StoreName.My, StoreLocation.CurrentUser))
                {
                    store.Open(OpenFlags.ReadWrite);
                    store.Remove(certificate);
                }
            }
        }

        [Fact]
        public void RemoveCertFailsWhenNoSelfSignedCertificateIsInTheStore()
        {
            AssertFailed(Run(Exe, null, null, "remove-cert"), "Certificate could not be found in store");
        }

        [Fact]
        public void UnknownVerbExitsWithZero()
        {
            Assert.Equal(0, Run(Exe, null, null, "Start-Service").ExitCode);
        }

        [Fact]
        public void TrayShowsTheServiceStateItPollsAndItsMenuReachesTheService()
        {
            var folder = ProgramRunner.TempFolder();
            var explorerLog = Path.Combine(folder, "explorer.log");
            File.WriteAllText(Path.Combine(folder, "explorer.exe"), $"#!/bin/sh\necho \"$*\" >> \"{explorerLog}\"\n");
            Run("chmod", null, null, "+x", Path.Combine(folder, "explorer.exe"));
            var serviceLog = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Telvonex Communications", "Logs", "BodyWornCameraService.log");
            Directory.CreateDirectory(Path.GetDirectoryName(serviceLog));
            File.WriteAllText(serviceLog, "service log line");
            var settings = File.Exists(Constants.SettingsFile) ? File.ReadAllText(Constants.SettingsFile) : null;

            // The IPC socket and the service's lock file go to the temporary folder: one of the test's own.
            var info = new ProcessStartInfo("mono", $"\"{TrayPeer}\" service") { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true };
            info.EnvironmentVariables["TMPDIR"] = folder;
            var lockFile = Path.Combine(folder, LockFileName);
            using (var service = Process.Start(info))
            {
                try
                {
                    Assert.Equal("ready", service.StandardOutput.ReadLine());
                    File.WriteAllText(lockFile, service.Id.ToString());

                    var environment = new Dictionary<string, string> { ["MONO_PATH"] = ServiceControlManager, ["MONO_REGISTRY_PATH"] = folder, ["TMPDIR"] = folder, ["PATH"] = folder + ":" + Environment.GetEnvironmentVariable("PATH") };
                    var output = Run(TrayPeer, folder, environment, "running").Output;

                    AssertInOrder(output,
                        "tooltip: TELVONEX Optimizer Body Worn Extension: errors",
                        "startService=False stopService=True restartService=True setup=True settings=True errorInformation=True",
                        "error info: Not logged in to the VMS | The service has no VMS login.",
                        "setup shown: True",
                        "login: Login failed: InvalidCredentials",
                        "login: Connected",
                        "tooltip: TELVONEX Optimizer Body Worn Extension: running",
                        "errorInformation=False",
                        "settings saved",
                        "dialog: Save As",
                        "about: TELVONEX Optimizer Body Worn Extension | Version 1.0.0.0",
                        "exited");
                    Assert.DoesNotContain("exception", output);

                    Assert.Contains("<DisableAlarms>true</DisableAlarms>", File.ReadAllText(Constants.SettingsFile));
                    service.StandardInput.Close();
                    Assert.Contains("service: listener restarted", service.StandardOutput.ReadToEnd());

                    // The saved archive is shown in its folder.
                    var archive = File.ReadAllText(explorerLog).Trim().Substring("/select,".Length);
                    using (var zip = ZipFile.OpenRead(archive))
                    {
                        Assert.Contains("BodyWornCameraService.log", zip.Entries.Select(entry => entry.Name));
                    }

                    File.Delete(archive);
                }
                finally
                {
                    service.StandardInput.Close();
                    service.WaitForExit(10000);
                    File.Delete(serviceLog);
                    if (settings != null)
                    {
                        File.WriteAllText(Constants.SettingsFile, settings);
                    }
                }
            }
        }

        [Fact]
        public void TrayOffersStartForAStoppedServiceAndStartsRestartsAndStopsIt()
        {
            var folder = ProgramRunner.TempFolder();
            var lockFile = Path.Combine(folder, LockFileName);
            try
            {
                var output = Run(TrayPeer, null, new Dictionary<string, string> { ["MONO_PATH"] = ServiceControlManager, ["MONO_REGISTRY_PATH"] = folder, ["TMPDIR"] = folder }, "stopped").Output;

                AssertInOrder(output,
                    "tooltip: TELVONEX Optimizer Body Worn Extension: not running",
                    "startService=True stopService=False restartService=False setup=False",
                    "tooltip: TELVONEX Optimizer Body Worn Extension: starting...",
                    "tooltip: TELVONEX Optimizer Body Worn Extension: errors",
                    "startService=False stopService=True restartService=True setup=True settings=True errorInformation=True",
                    "tooltip: TELVONEX Optimizer Body Worn Extension: restarting...",
                    "tooltip: TELVONEX Optimizer Body Worn Extension: errors",
                    "tooltip: TELVONEX Optimizer Body Worn Extension: not running",
                    "startService=True stopService=False",
                    "exited");
            }
            finally
            {
                if (File.Exists(lockFile))
                {
                    Run("kill", null, null, File.ReadAllText(lockFile).Trim());
                }
            }
        }

        private static string ServiceControlManager
        {
            get
            {
                var folder = new DirectoryInfo(Path.GetDirectoryName(Exe));
                while (!File.Exists(Path.Combine(folder.FullName, "Telvonex.sln")))
                {
                    folder = folder.Parent;
                }

                return Path.Combine(folder.FullName, "stubs", "ServiceControlManager", "bin", Path.GetFileName(Path.GetDirectoryName(Path.GetDirectoryName(Exe))), "net48");
            }
        }

        private static (int ExitCode, string Output) Run(string program, string workingDirectory, IDictionary<string, string> environment, params string[] args)
        {
            var quoted = string.Join(" ", args.Select(arg => "\"" + arg + "\""));
            var info = program.EndsWith(".exe")
                ? new ProcessStartInfo("mono", $"\"{program}\" {quoted}")
                : new ProcessStartInfo(program, quoted);
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            info.RedirectStandardError = true;
            info.WorkingDirectory = workingDirectory ?? Path.GetTempPath();
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            foreach (var pair in environment ?? new Dictionary<string, string>())
            {
                info.EnvironmentVariables[pair.Key] = pair.Value;
            }

            using (var process = Process.Start(info))
            {
                var error = process.StandardError.ReadToEndAsync();
                var output = process.StandardOutput.ReadToEnd() + error.Result;
                process.WaitForExit();
                return (process.ExitCode, output);
            }
        }

        private static void AssertFailed((int ExitCode, string Output) result, string error)
        {
            Assert.Equal(FailedExitCode, result.ExitCode);
#if DEBUG
            // The debug build's tracker throws the tracked error again, which prints it.
            Assert.Contains(error, result.Output);
#endif
        }

        private static void AssertInOrder(string output, params string[] parts)
        {
            var position = 0;
            foreach (var part in parts)
            {
                var found = output.IndexOf(part, position, StringComparison.Ordinal);
                Assert.True(found >= 0, $"'{part}' missing or out of order in:\n{output}");
                position = found + part.Length;
            }
        }
    }
}
