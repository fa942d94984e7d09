/*
 * Tests for the shared utilities: registry-backed settings, hashing, time-range sets, a
 * multi-valued map, a bounded queue, cross-process calls, service control through the sc tool, and
 * the archive creator with its save dialog. Several tests run under Mono on a non-Windows host and
 * provide what the code calls out to: the per-user registry folder, a shell script named sc placed
 * first on PATH, an echo server in a child process, and a timer that clicks the dialog's Save
 * button. Process-wide changes are undone afterwards: PATH, the current directory and a blocking
 * file are restored or removed in finally, or right after the thread joins.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.IO.Compression;
using System.Windows.Forms;
using Telvonex.OptimizerCommon;
using Telvonex.OptimizerCommon.Util;
using Telvonex.OptimizerCommon.Util.Data;
using Telvonex.OptimizerCommon.Util.Service;
using Telvonex.Tests.IpcPeer;
using Xunit;

namespace Telvonex.Tests.OptimizerCommon
{
    public class UtilTests
    {
        /// <summary>
        /// Builds UTC times on one fixed day with only the hour varying, so the time-range traces
        /// below read in hours.
        /// </summary>
        private static DateTime T(int hour) => new DateTime(2024, 1, 1, hour, 0, 0, DateTimeKind.Utc);

        [Fact]
        public void SettingsKeepValuesInTheRegistry()
        {
            // The first read supplies the id; the second must return the same string, so the id is
            // stored, not generated again on each read.
            var installationId = Settings.InstallationId;
            Assert.True(Guid.TryParse(installationId, out var id) && id != Guid.Empty);
            Assert.Equal(installationId, Settings.InstallationId);

            Settings.IsUpdating = true;
            Assert.True(Settings.IsUpdating);
            Settings.IsUpdating = false;
            Assert.False(Settings.IsUpdating);
            // After false, the raw value reads as null, so clearing the setting leaves no value
            // behind.
            Assert.Null(new RegistryService(@"SOFTWARE\Telvonex Communications\TELVONEX Optimizer for Milestone XProtect").ReadString("Updating", null, true));

            // A value that can't be written is an error its caller sees, as InstallationId's fallback needs.
            var userStore = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), ".mono", "registry", "CurrentUser");
            // A plain file sits where a key's folder would be in Mono's per-user registry store,
            // so writing under that name cannot create the folder.
            var blocked = Path.Combine(Directory.CreateDirectory(userStore).FullName, "blocked" + Guid.NewGuid().ToString("N"));
            File.WriteAllText(blocked, "a file where the key's folder goes");
            try
            {
                Assert.ThrowsAny<Exception>(() => new RegistryService(Path.GetFileName(blocked) + @"\App").WriteString("Name", "value", true));
            }
            finally
            {
                File.Delete(blocked);
            }
        }

        [Fact]
        public void HashUtilDerivesFromSha1()
        {
            // The id is the upper-case hex SHA-1 digest of "abc".
            Assert.Equal("A9993E364706816ABA3E25717850C26C9CD0D89D", HashUtil.GetHashedId("abc"));
            // The Guid is made from the first 16 bytes of that same digest, in the order the hex
            // shows them.
            Assert.Equal(new Guid(new byte[] { 0xA9, 0x99, 0x3E, 0x36, 0x47, 0x06, 0x81, 0x6A, 0xBA, 0x3E, 0x25, 0x71, 0x78, 0x50, 0xC2, 0x6C }), HashUtil.GetGuid("abc"));
            // The int is the digest's first four bytes read little-endian: A9 99 3E 36 becomes
            // 0x363E99A9.
            Assert.Equal(0x363E99A9, HashUtil.GetHashedInt("abc"));
            Assert.Equal(-2078890620, HashUtil.GetHashedInt("c"));
            // With true, "c" gives the non-negative counterpart of the value above.
            Assert.Equal(2078890620, HashUtil.GetHashedInt("c", true));
        }

        [Fact]
        public void TimeRangeCollectionMergesSplitsAndIntersects()
        {
            // Trace: 1–3 plus 2–5 overlap and merge into 1–5, while 8–9 stays a separate item.
            var collection = new TimeRangeCollection(T(1), T(3));
            collection.Add(new TimeRange(T(2), T(5)));
            collection.Add(new TimeRange(T(8), T(9)));
            Assert.Equal(new[] { new TimeRange(T(1), T(5)), new TimeRange(T(8), T(9)) }, collection.Items);

            // Removing 2–3 splits 1–5 into a piece before 2 and a piece after 3, giving three
            // items.
            collection.Remove(new TimeRange(T(2), T(3)));
            Assert.Equal(3, collection.Items.Count);
            Assert.False(collection.Contains(T(2).AddMinutes(30)));
            Assert.True(collection.Contains(T(4)));
            // The pieces cover 1 + 2 + 1 hours, less two ticks that are lost at the cut ends
            // around the removed range.
            Assert.Equal(TimeSpan.FromHours(4) - TimeSpan.FromTicks(2), collection.Duration);

            // Intersecting with 4 to 8:30 keeps 4–5 from the middle item and 8 to 8:30 from the
            // last; the first item lies outside.
            var intersection = collection.Intersection(new TimeRangeCollection(T(4), T(8).AddMinutes(30)));
            Assert.Equal(new[] { new TimeRange(T(4), T(5)), new TimeRange(T(8), T(8).AddMinutes(30)) }, intersection.Items);

            // Ranges 1–2 and 4–5 are disjoint, and + rejects them instead of covering the gap.
            Assert.Throws<ArgumentException>(() => new TimeRange(T(1), T(2)) + new TimeRange(T(4), T(5)));
            // A range built from DateTime.Now, which is local rather than UTC, is rejected by this
            // collection.
            Assert.Throws<ArgumentException>(() => collection.Add(new TimeRange(DateTime.Now, DateTime.Now.AddHours(1))));
        }

        [Fact]
        public void MultiMapKeepsDistinctValuesPerKey()
        {
            var map = new MultiMap<string, int>();
            map.Add("a", 1);
            map.Add("a", 2);
            // Adding 1 to "a" again changes nothing, because the values kept under a key are
            // distinct.
            map.Add("a", 1);
            map.Add("b", 3);

            Assert.Equal(new[] { 1, 2 }, map.GetValues("a"));
            // GetAndRemove returns the values and empties the key; GetValues then yields an empty
            // sequence rather than failing.
            Assert.Equal(new[] { 1, 2 }, map.GetAndRemove("a"));
            Assert.Empty(map.GetValues("a"));
            Assert.Equal(new[] { 3 }, map.GetAllValues());
        }

        [Fact]
        public async Task DataQueueBlocksWhenFullAndTimesOut()
        {
            // Capacity 2 with a 200 ms timeout that applies both to enqueueing into a full queue
            // and to dequeueing from an empty one.
            using (var queue = new DataQueue<int>(2, TimeSpan.FromMilliseconds(200)))
            {
                queue.Enqueue(1);
                await queue.EnqueueAsync(2);
                // The queue already holds two items, so the third enqueue waits 200 ms and then
                // throws.
                Assert.Throws<TimeoutException>(() => queue.Enqueue(3));

                Assert.Equal(1, await queue.DequeueAsync());
                queue.Enqueue(3);
                Assert.Equal(2, await queue.DequeueAsync());
                // TryDequeueAsync reports its outcome as a tuple and gives (false, 0) on timeout.
                // DequeueAsync on the empty queue throws instead, after the queue's own 200 ms.
                Assert.Equal((true, 3), await queue.TryDequeueAsync());
                Assert.Equal((false, 0), await queue.TryDequeueAsync(TimeSpan.FromMilliseconds(50)));
                await Assert.ThrowsAsync<TimeoutException>(() => queue.DequeueAsync());
            }
        }

        [Fact]
        public void IpcCommunicatorCallsTheServerInAnotherProcess()
        {
            // The process id makes the port name unique, so concurrent test processes don't share
            // an endpoint.
            var port = "UtilTests" + Process.GetCurrentProcess().Id;
            var info = new ProcessStartInfo("mono", "\"" + typeof(EchoServer).Assembly.Location + "\" " + port)
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            using (var server = Process.Start(info))
            {
                try
                {
                    // The child prints "ready" once it is listening; reading that line first keeps
                    // the client from connecting too early.
                    Assert.Equal("ready", server.StandardOutput.ReadLine());

                    var client = new IpcCommunicator<IEchoService, EchoRemoteObject>(port).SetupClient();

                    // The reply ends with the child's process id, showing the call ran in the
                    // other process.
                    Assert.Equal("hi:" + server.Id, client.Echo("hi"));
                }
                finally
                {
                    // Closing standard input tells the echo server to stop; the test fails if it
                    // has not exited within ten seconds.
                    server.StandardInput.Close();
                    Assert.True(server.WaitForExit(10000));
                }
            }
        }

        [Fact]
        public async Task ServiceManagerReportsWhatTheServiceControlToolsSay()
        {
            // No service control manager here: each call that asks it fails.
            using (var serviceManager = new ServiceManager("TelvonexTestService", TimeSpan.FromMilliseconds(300)))
            {
                // With no service control manager, both the status query and the start call throw
                // NotImplementedException.
                Assert.Throws<NotImplementedException>(() => serviceManager.IsRunning);
                await Assert.ThrowsAsync<NotImplementedException>(() => serviceManager.StartServiceAsync(CancellationToken.None));

                // Recovery is set with "sc": access denied (5) is tolerated, other failures are not.
                var folder = ProgramRunner.TempFolder();
                var sc = Path.Combine(folder, "sc");
                var path = Environment.GetEnvironmentVariable("PATH");
                // The temp folder is put first on PATH, so a script named sc there is found ahead
                // of anything else.
                Environment.SetEnvironmentVariable("PATH", folder + Path.PathSeparator + path);
                try
                {
                    // No sc exists in the folder yet, so starting it fails with Win32Exception.
                    Assert.Throws<Win32Exception>(() => serviceManager.EnableRecovery());

                    // The script saves its arguments to a file and exits with 5, the tolerated
                    // access-denied code.
                    File.WriteAllText(sc, "#!/bin/sh\necho \"$@\" > \"" + sc + ".args\"\nexit 5\n");
                    Process.Start("chmod", "+x \"" + sc + "\"").WaitForExit();
                    serviceManager.EnableRecovery();
                    // Recovery is set as a restart after 60000 on failure, with a reset of 0.
                    Assert.Equal("failure TelvonexTestService reset= 0 actions= restart/60000", File.ReadAllText(sc + ".args").Trim());

                    File.WriteAllText(sc, "#!/bin/sh\nexit 2\n");
                    // Exit code 2 is not tolerated and surfaces as a plain Exception that names
                    // the code.
                    Assert.Equal("Exit code was non-zero: 2", Assert.Throws<Exception>(() => serviceManager.EnableRecovery()).Message);
                }
                finally
                {
                    Environment.SetEnvironmentVariable("PATH", path);
                }
            }
        }
    
        [Fact]
        public void ArchiveCreatorZipsTheFolderToTheFileTheUserSaves()
        {
            var folder = ProgramRunner.TempFolder();
            var source = Directory.CreateDirectory(Path.Combine(folder, "logs"));
            File.WriteAllText(Path.Combine(source.FullName, "service.log"), "started");
            var target = Directory.CreateDirectory(Path.Combine(folder, "saved"));
            FileInfo archive = null;

            // Mono posts WinForms work to the thread that made the first control: the UI tests' thread.
            OptimizerCommonUI.UiThread.Run(() => { });

            // The user accepts the name the save dialog proposes, in the folder it opens (the
            // process's current one, given back afterwards).
            var currentDirectory = Environment.CurrentDirectory;
            // The save dialog blocks CreateAsync, so it runs on its own thread while a timer on
            // that thread polls the open forms for the dialog's Save button.
            var ui = new Thread(() =>
            {
                Environment.CurrentDirectory = target.FullName;
                using (var timer = new System.Windows.Forms.Timer { Interval = 200 })
                {
                    timer.Tick += (s, e) =>
                    {
                        // Every control on every open form is searched recursively for a button
                        // whose text, with '&' mnemonics removed, is "Save".
                        var save = Application.OpenForms.Cast<Form>().SelectMany(Controls).OfType<Button>()
                            .FirstOrDefault(b => b.Text.Replace("&", string.Empty) == "Save");
                        if (save != null)
                        {
                            // The timer stops before the click, so Save is clicked only once.
                            timer.Stop();
                            save.PerformClick();
                        }
                    };
                    timer.Start();
                    archive = ArchiveCreator.CreateAsync(source, "logs").GetAwaiter().GetResult();
                }
            });
            // WinForms dialogs require a single-threaded apartment.
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();

            // The join is bounded at 30 seconds, and the directory is restored before the asserts
            // so a failure cannot leave it changed.
            var finished = ui.Join(30000);
            Environment.CurrentDirectory = currentDirectory;
            Assert.True(finished);
            // The proposed file name is the given name plus ".zip", in the folder the dialog
            // opened.
            Assert.Equal(Path.Combine(target.FullName, "logs.zip"), archive.FullName);
            using (var zip = ZipFile.OpenRead(archive.FullName))
            {
                // The archive holds just the folder's file, named relative to the folder.
                Assert.Equal("service.log", zip.Entries.Single().FullName);
            }
        }

        /// <summary>
        /// Yields a control followed by all of its descendants, depth first.
        /// </summary>
        private static IEnumerable<Control> Controls(Control control) =>
            new[] { control }.Concat(control.Controls.Cast<Control>().SelectMany(Controls));
    }
}
