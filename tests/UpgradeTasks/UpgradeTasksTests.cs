/*
 * Runs the installer executable as a child process for each phase through ProgramRunner, and
 * checks the exit codes and the order of lines in the output. MONO_TRACE_LISTENER is set so that
 * trace output goes to the console and is captured. The last two tests run the TaskWindowPeer
 * program instead, which drives a TaskWindow and prints what it sees. AssertInOrder is the shared
 * check.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Telvonex.BodyWornCamera;
using UpgradeTasks;
using Xunit;

namespace Telvonex.Tests.UpgradeTasks
{
    /// <summary>
    /// The installer phases, run from the exe as the installer runs them. The service control manager
    /// is not on these machines, so every phase ends at its first service step with -2 (254).
    /// </summary>
    public class UpgradeTasksTests
    {
        /// <summary>
        /// The assembly that defines TaskWindow is the executable under test.
        /// </summary>
        private static readonly string Exe = typeof(TaskWindow).Assembly.Location;

        private static (int ExitCode, string Output) Run(params string[] args) =>
            ProgramRunner.Run(Exe, new Dictionary<string, string> { ["MONO_TRACE_LISTENER"] = "Console.Out" }, args);

        [Fact]
        public void NoArgumentExitsWithMinusOne()
        {
            var (exitCode, output) = Run();

            // An exit code of -1 is read back as the unsigned byte 255.
            Assert.Equal(255, exitCode);
            Assert.Contains("BodyWornInstaller: No input args", output);
        }

        [Fact]
        public void UnknownPhaseExitsWithMinusOne()
        {
            var (exitCode, output) = Run("Bogus", "/silent");

            Assert.Equal(255, exitCode);
            Assert.Contains("Unsupported action: Bogus", output);
        }

        [Fact]
        public void BeforeUpgradeStopsInOrderAndEndsAtTheFirstFailingAction()
        {
            var (exitCode, output) = Run("BeforeUpgrade", "/silent");

            Assert.Equal(254, exitCode);
            AssertInOrder(output, "Stopping service...", "Service stopped", "Manager closed", "Action failed: Stopping VMS recording server");
            // The phase stops at the failing action, so later steps such as waiting for process
            // exits never run.
            Assert.DoesNotContain("Waiting for processes exits", output);

            // BeforeUninstall, run without /silent, ends with the same code.
            Assert.Equal(254, Run("BeforeUninstall").ExitCode);
        }

        [Fact]
        public void AfterInstallStartsTheRecordingServicesFirst()
        {
            var (exitCode, output) = Run("AfterInstall", "/silent");

            Assert.Equal(254, exitCode);
            Assert.Contains("Action failed: Restarting VMS recording server", output);
        }

        [Fact]
        public void AfterUninstallDeletesTheApplicationDataEvenWhenTheRecordingServicesFail()
        {
            var dataFolder = Constants.ApplicationDataDirectory;
            // Gives the data folder some content, so that its deletion can be observed.
            Directory.CreateDirectory(dataFolder + @"\Recordings");
            File.WriteAllText(dataFolder + @"\settings.xml", "<settings/>");

            Assert.Equal(254, Run("AfterUninstall", "/silent").ExitCode);
            // The folder is gone even though the phase still ends with 254.
            Assert.False(Directory.Exists(dataFolder));

            // On this second run the folder no longer exists, and the log shows the failed clear
            // before the recording service start, so the failure does not end the phase.
            var (exitCode, output) = Run("AfterUninstall", "/silent");
            Assert.Equal(254, exitCode);
            AssertInOrder(output, "Failed to clear application data", "Starting VMS recording service...");
        }

        [Fact]
        public void VerifyEnvironmentFailsWithoutRecordingService()
        {
            var (exitCode, output) = Run("VerifyEnvironment", "/silent");

            Assert.Equal(254, exitCode);
            Assert.Contains("Action failed: Verify environment", output);
        }

        [Fact]
        public void TaskWindowShowsEachActionAndClosesWithOk()
        {
            var output = ProgramRunner.Run(TaskWindowPeer, null, "ok").Output;

            AssertInOrder(output, "label: First step", "marquee visible: True", "cancel visible: False", "result: OK");
        }

        [Fact]
        public void TaskWindowCancelButtonAppearsAfterThirtySecondsAndCancels()
        {
            var output = ProgramRunner.Run(TaskWindowPeer, null, "cancel").Output;

            AssertInOrder(output, "label: Waiting", "cancel visible: False", "cancel appeared after: ", "result: Abort");
            // Parses the whole seconds printed after "after: ", up to the end of that line.
            var seconds = int.Parse(output.Substring(output.IndexOf("after: ") + 7).Split('\n')[0].Trim());
            // The peer polls every 100 ms, gives up after 40 s and prints whole seconds, so 25 to
            // 39 allows for timing around the expected appearance while excluding a timeout.
            Assert.InRange(seconds, 25, 39);
        }

        private static string TaskWindowPeer => typeof(Telvonex.Tests.TaskWindowPeer.Program).Assembly.Location;

        private static void AssertInOrder(string output, params string[] parts)
        {
            var position = 0;
            foreach (var part in parts)
            {
                // Each part is searched with an ordinal match starting at the end of the previous
                // one; a missing part or one that appears earlier than the one before it fails
                // with the full output.
                var found = output.IndexOf(part, position, StringComparison.Ordinal);
                Assert.True(found >= 0, $"'{part}' missing or out of order in:\n{output}");
                position = found + part.Length;
            }
        }
    }
}
