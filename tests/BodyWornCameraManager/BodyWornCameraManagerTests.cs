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
    /// The manager's verbs and its tray run from its exe; TrayPeer stands in for the service over IPC.
    /// The Windows service control manager is not on these machines: the verbs follow the code to its
    /// error path, and the tray runs over the stand-in (stubs/ServiceControlManager, loaded with
    /// MONO_PATH), with a registry, IPC socket and service lock file of the test's own
    /// (MONO_REGISTRY_PATH, TMPDIR), and the Windows shell's stand-in (stubs/WindowsShell) on PATH.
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
        private static readonly string AdminTasks = typeof(Telvonex.AdminTasks.Program).Assembly.Location;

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
        public void RemoveCertRemovesTheProductsCertificateAndLeavesAnother()
        {
            var product = UserStoreCertificate.Create(Constants.SelfSignedCertName, StoreLocation.LocalMachine);
            var other = UserStoreCertificate.Create("127.0.0.1", StoreLocation.LocalMachine);
            using (var store = new X509Store(StoreName.My, StoreLocation.LocalMachine))
            {
                try
                {
                    Assert.Equal(0, Run(Exe, null, null, "remove-cert").ExitCode);
                    AssertFailed(Run(Exe, null, null, "remove-cert"), "Certificate could not be found in store");

                    // Read once the verbs are done: an open store keeps what it read first.
                    store.Open(OpenFlags.ReadWrite);
                    Assert.Empty(store.Certificates.Find(X509FindType.FindByThumbprint, product.Thumbprint, false));
                    Assert.NotEmpty(store.Certificates.Find(X509FindType.FindByThumbprint, other.Thumbprint, false));
                }
                finally
                {
                    store.Open(OpenFlags.ReadWrite);
                    store.Remove(product);
                    store.Remove(other);
                }
            }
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

                    using (var tray = new Tray(folder))
                    {
                        tray.Tooltip("errors");
                        tray.Menu("Show error information");
                        tray.Window("The service has no VMS login. Open the connection setup.");
                        tray.Click("OK");

                        tray.Menu("Open connection setup");
                        tray.Window("Connection setup - " + Constants.ProductName);
                        tray.Xdotool("type", "http://127.0.0.1:8081\tadmin\twrong");
                        tray.Click("Log in");
                        tray.Window("Login failed: InvalidCredentials");
                        // The password box lies above the button.
                        tray.Xdotool("mousemove", "--window", tray.Window("Log in"), "150", "-68", "click", "1", "key", "End", "shift+Home", "type", "secret");
                        tray.Click("Log in");
                        tray.Window("Connected");
                        tray.Tooltip("running");

                        tray.Menu("Settings");
                        tray.Click("Disable alarms");
                        tray.Click("Save");

                        // Mono's save dialog offers the preset name in the working folder (the test's own).
                        tray.Menu("Save logs...");
                        tray.Window("Save As");
                        tray.Click("Save");
                        tray.Menu("About");
                        tray.Window("Version 1.0.0.0");
                        tray.Click("OK");
                        tray.Exit();
                    }

                    Assert.Contains("<DisableAlarms>true</DisableAlarms>", File.ReadAllText(Constants.SettingsFile));
                    service.StandardInput.Close();
                    Assert.Contains("service: listener restarted", service.StandardOutput.ReadToEnd());

                    // The saved archive is shown in its folder.
                    var archive = File.ReadAllText(Path.Combine(folder, "open.log")).Trim().Substring("explorer.exe /select,".Length);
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
                // The manager logs the states it shows.
                Assert.Equal(0, Run(AdminTasks, null, new Dictionary<string, string> { ["MONO_REGISTRY_PATH"] = folder }, "/ul", $"BodyWornCameraManager|1|{folder}/manager.log").ExitCode);
                using (var tray = new Tray(folder))
                {
                    tray.Tooltip("not running");
                    tray.Menu("Start service");
                    tray.Tooltip("errors");
                    tray.Menu("Restart service");
                    tray.Tooltip("errors");
                    tray.Menu("Stop service");
                    tray.Tooltip("not running");
                    tray.Exit();
                }

                AssertInOrder(File.ReadAllText(Path.Combine(folder, "manager.log")),
                    "Service status: Stopped",
                    "Service status: Starting",
                    "Service status: Failed: Not logged in to the VMS",
                    "Service status: Restarting",
                    "Service status: Failed: Not logged in to the VMS",
                    "Service status: Stopping",
                    "Service status: Stopped");
            }
            finally
            {
                if (File.Exists(lockFile))
                {
                    Run("kill", null, null, File.ReadAllText(lockFile).Trim());
                }
            }
        }

        private static string Checkout
        {
            get
            {
                var folder = new DirectoryInfo(Path.GetDirectoryName(Exe));
                while (!File.Exists(Path.Combine(folder.FullName, "Telvonex.sln")))
                {
                    folder = folder.Parent;
                }

                return folder.FullName;
            }
        }

        private static string ServiceControlManager =>
            Path.Combine(Checkout, "stubs", "ServiceControlManager", "bin", Path.GetFileName(Path.GetDirectoryName(Path.GetDirectoryName(Exe))), "net48");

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

        /// <summary>
        /// The manager's exe started without a verb as a user starts it (over the stand-ins, in the test's
        /// folder, with the service installed: TrayPeer is its image), its icon docked in a system tray
        /// (trayer) on the test's display and reached as a user reaches it (xdotool): its tooltip, its
        /// menu by the keys, windows by their text (Mono names a control's window after it).
        /// </summary>
        private sealed class Tray : IDisposable
        {
            // The Up key walks the menu from its bottom; "Show error information" shows only while the service fails.
            private static readonly string[] MenuFromBottom = { "Exit", "About", "Save logs...", "Help", "Settings", "Restart service", "Stop service", "Start service", "Open connection setup", "Show error information" };
            private readonly Process systemTray;
            private readonly Process process;
            private readonly string iconX;

            public Tray(string folder)
            {
                Assert.Equal(0, Run(TrayPeer, null, new Dictionary<string, string> { ["MONO_REGISTRY_PATH"] = folder }, "install").ExitCode);
                systemTray = Process.Start(new ProcessStartInfo("trayer", "--edge top --align right --widthtype pixel --width 24 --heighttype pixel --height 24") { UseShellExecute = false });
                Window("panel");
                iconX = (int.Parse(Xdotool("getdisplaygeometry").Split(' ')[0]) - 12).ToString();
                var info = new ProcessStartInfo("mono", $"\"{Exe}\"") { UseShellExecute = false, WorkingDirectory = folder };
                info.EnvironmentVariables["MONO_IOMAP"] = "all";
                info.EnvironmentVariables["MONO_PATH"] = ServiceControlManager;
                info.EnvironmentVariables["MONO_REGISTRY_PATH"] = folder;
                info.EnvironmentVariables["TMPDIR"] = folder;
                info.EnvironmentVariables["PATH"] = Path.Combine(Checkout, "stubs", "WindowsShell") + ":" + Environment.GetEnvironmentVariable("PATH");
                info.EnvironmentVariables["SHELL_OPEN_LOG"] = Path.Combine(folder, "open.log");
                process = Process.Start(info);
            }

            public string Xdotool(params string[] args) => Run("xdotool", null, null, args).Output.Trim();

            /// <summary>Waits (a minute at most) for the tooltip that the pointer resting on the icon shows to end so.</summary>
            public void Tooltip(string ending)
            {
                var text = string.Empty;
                for (var wait = Stopwatch.StartNew(); !text.EndsWith(": " + ending) && wait.Elapsed.TotalSeconds < 60;)
                {
                    text = Xdotool("mousemove", "0", "0", "sleep", "0.2", "mousemove", iconX, "12", "sleep", "1.5", "search", "--onlyvisible", "--name", $"^{Constants.ProductName}: ", "getwindowname");
                }

                Assert.EndsWith(": " + ending, text);
            }

            public void Menu(string item) =>
                Xdotool(new[] { "mousemove", iconX, "12", "click", "3", "sleep", "1.5", "key" }.Concat(Enumerable.Repeat("Up", Array.IndexOf(MenuFromBottom, item) + 1)).Concat(new[] { "Return" }).ToArray());

            /// <summary>Waits (30 seconds at most) for a shown window of the name.</summary>
            public string Window(string name)
            {
                var id = string.Empty;
                for (var wait = Stopwatch.StartNew(); id.Length == 0 && wait.Elapsed.TotalSeconds < 30; System.Threading.Thread.Sleep(200))
                {
                    id = Xdotool("search", "--onlyvisible", "--name", $"^{name}$").Split('\n')[0];
                }

                Assert.True(id.Length > 0, "no window: " + name);
                return id;
            }

            public void Click(string name) => Xdotool("mousemove", "--window", Window(name), "5", "5", "click", "1");

            public void Exit()
            {
                Menu("Exit");
                Assert.True(process.WaitForExit(30000), "the tray did not end");
                Assert.Equal(0, process.ExitCode);
            }

            public void Dispose()
            {
                if (!process.HasExited)
                {
                    process.Kill();
                }

                systemTray.Kill();
                process.Dispose();
                systemTray.Dispose();
            }
        }
    }
}
