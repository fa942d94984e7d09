/*
 * Runs the built AdminTasks program as a separate process for each switch and checks its exit
 * code. Success gives 0, missing or absent arguments give 1, and failed or unknown commands give
 * 2. Tests also check the files, registry values and log lines the program leaves behind; the log
 * is the shared AdminTask.log under common application data. Tests that need machine-wide folders
 * create them when they are absent and afterwards delete only what they created.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Telvonex.LoggerRegistryConfig;
using Telvonex.OptimizerCommon;
using Xunit;

namespace Telvonex.Tests.AdminTasks
{
    public class AdminTasksTests
    {
        /// <summary>
        /// The assembly location of the real program, so every test runs the built executable
        /// through ProgramRunner.
        /// </summary>
        private static readonly string Exe = typeof(Telvonex.AdminTasks.Program).Assembly.Location;

        /// <summary>
        /// Rereads the whole log on each access, so the text also holds lines from earlier runs and
        /// tests.
        /// </summary>
        private static string RemoteLog => File.ReadAllText(Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Telvonex Communications", "TELVONEX Optimizer", "AdminTask.log"));

        private static (int ExitCode, string Output) Run(params string[] args) => ProgramRunner.Run(Exe, null, args);

        [Fact]
        public void NoArgumentPrintsUsage()
        {
            var (exitCode, output) = Run();

            Assert.Equal(1, exitCode);
            Assert.Contains("AdminTasks /uuds <general/device> <enable(0/1)>", output);
        }

        [Fact]
        public void UpdateLogSettingsIsWhatTheApplicationLogsWith()
        {
            var logFile = Path.Combine(ProgramRunner.TempFolder(), "app.log");

            // Each /ul entry has the form name|enabled|file. The entry "malformed|1" has no file,
            // yet the run still returns 0, so one bad entry does not fail the command.
            Assert.Equal(0, Run("/ul", "TestApp|1|" + logFile, "malformed|1").ExitCode);
            // Init runs after the program has stored the settings, so this process's logger is set
            // up from them and writes to logFile.
            Log.Init("TestApp", "TestApp");
            Log.Info("started {0}", 42);
            Assert.Contains("started 42", File.ReadAllText(logFile));

            // Disabling with 0 leaves the stored file path at logFile rather than "ignored", and
            // Error then writes nothing.
            Assert.Equal(0, Run("/ul", "TestApp|0|ignored").ExitCode);
            Log.Init("TestApp", "TestApp");
            Log.Error("not written");
            Assert.Equal(logFile, Log.Settings.LogFile);
            Assert.DoesNotContain("not written", File.ReadAllText(logFile));
        }

        // Reads the settings in a new process, as the program's other processes do: Mono keeps a registry key's values
        // in a process for as long as it holds the key open.
        private static string ReadUsageDataSettings() => ProgramRunner.Run(
            Path.Combine(Path.GetDirectoryName(typeof(object).Assembly.Location), "csharp.exe"),
            null,
            "-r:" + typeof(Settings).Assembly.Location,
            "-e",
            "print(Telvonex.OptimizerCommon.Settings.DeviceDataCollectionEnabled + \" \" + Telvonex.OptimizerCommon.Settings.UsageDataCollectionEnabled)").Output.Trim();

        [Fact]
        public void UsageDataSettingsAreWrittenToTheRegistry()
        {
            // The helper prints the device flag first and the general flag second. So device 0 and
            // general 1 read back as "False True", and the swapped values give "True False".
            Assert.Equal(0, Run("/uuds", "device", "0").ExitCode);
            Assert.Equal(0, Run("/uuds", "general", "1").ExitCode);
            Assert.Equal("False True", ReadUsageDataSettings());

            Assert.Equal(0, Run("/uuds", "device", "1").ExitCode);
            Assert.Equal(0, Run("/uuds", "general", "0").ExitCode);
            Assert.Equal("True False", ReadUsageDataSettings());

            // A /uuds call with only the kind and no enable value exits with 1 and logs the
            // missing arguments.
            Assert.Equal(1, Run("/uuds", "device").ExitCode);
            Assert.Contains("Missing arguments for /uuds", RemoteLog);
        }

        [Fact]
        public void PublishAndUnpublishTheInstallerPage()
        {
            var root = ProgramRunner.TempFolder();
            // The download root is redirected to a temp folder, so the published page lands under
            // root.
            var environment = new Dictionary<string, string> { ["SSCM_DOWNLOAD_ROOT"] = root };
            var publishFolder = new DirectoryInfo(Definitions.OptimizerPublishFolder);
            // Remembers whether this test made the folder, so the finally block removes it only
            // then.
            var createdPublishFolder = !publishFolder.Exists;
            publishFolder.Create();
            try
            {
                File.WriteAllText(Path.Combine(publishFolder.FullName, "index.htm"), "<html/>");
                // The test executable stands in as the installer, so ver.txt can be compared with
                // its file version.
                File.Copy(Exe, Path.Combine(publishFolder.FullName, Definitions.OptimizerInstallerFile), true);
                var page = Path.Combine(root, "TELVONEX Optimizer", "(published version)", "en-US");

                Assert.Equal(0, ProgramRunner.Run(Exe, environment, "/publish").ExitCode);
                Assert.True(File.Exists(Path.Combine(page, "index.htm")));
                Assert.Equal(FileVersionInfo.GetVersionInfo(Exe).FileVersion, File.ReadAllText(Path.Combine(page, "ver.txt")));

                Assert.Equal(0, ProgramRunner.Run(Exe, environment, "/unpublish").ExitCode);
                Assert.False(Directory.Exists(page));
                // Unpublishing a page that is already gone still succeeds.
                Assert.Equal(0, ProgramRunner.Run(Exe, environment, "/unpublish").ExitCode);
            }
            finally
            {
                if (createdPublishFolder)
                {
                    publishFolder.Delete(true);
                }
            }
        }

        [Fact]
        public void PublishWithoutDownloadManagerFails()
        {
            // An empty download root makes /publish fail with 2.
            var (exitCode, _) = ProgramRunner.Run(Exe, new Dictionary<string, string> { ["SSCM_DOWNLOAD_ROOT"] = string.Empty }, "/publish");

            Assert.Equal(2, exitCode);
            Assert.Contains("Missing dlls for publishing", RemoteLog);
        }

        [Fact]
        public void ClearFolderDeletesItsFiles()
        {
            var folder = ProgramRunner.TempFolder();
            File.WriteAllText(Path.Combine(folder, "a.txt"), "a");
            Directory.CreateDirectory(Path.Combine(folder, "sub"));

            Assert.Equal(0, Run("/clearfolder", folder).ExitCode);

            Assert.Empty(Directory.GetFiles(folder));
            // /clearfolder removes only files; the subfolder survives.
            Assert.True(Directory.Exists(Path.Combine(folder, "sub")));
        }

        [Fact]
        public void CopySecureEntryFiles()
        {
            var source = new DirectoryInfo(Definitions.SecureEntryDataDir);
            var createdSource = !source.Exists;
            source.Create();
            try
            {
                File.WriteAllText(Path.Combine(source.FullName, "SecureEntry.log"), "log");
                var destination = ProgramRunner.TempFolder();

                Assert.Equal(0, Run("/cpse", destination).ExitCode);
                Assert.Equal("log", File.ReadAllText(Path.Combine(destination, "SecureEntry.log")));

                // A destination folder that does not exist gives exit code 2.
                Assert.Equal(2, Run("/cpse", Path.Combine(destination, "missing")).ExitCode);
                Assert.Contains("No valid destination directory", RemoteLog);
            }
            finally
            {
                if (createdSource)
                {
                    source.Delete(true);
                }
            }
        }

        [Fact]
        public void UnknownSwitchFails()
        {
            Assert.Equal(2, Run("/bogus").ExitCode);
            Assert.Contains("Unrecognized command: /bogus", RemoteLog);
        }
    }
}
