/*
 * Runs the peer program twice under mono as two separate processes: once as the service and once
 * with "client" as the manager. Both get the same fresh temporary folder as TMPDIR, so they can
 * reach each other there. The test starts the manager only after the service prints "ready". It
 * then compares the manager's output, one line per call, with the expected results. Closing the
 * service's standard input ends it, and the folder is removed afterwards.
 */
using System;
using System.Diagnostics;
using System.IO;
using Telvonex.Tests.ServicePeer;
using Xunit;

namespace Telvonex.Tests.BodyWornCamera
{
    public class ServiceControlIpcTests
    {
        /// <summary>
        /// The service and the manager are two processes; the channel's socket goes in a temporary
        /// folder of their own, so other programs serving the same channel on this machine do not meet them.
        /// </summary>
        [Fact]
        public void ManagerReadsStateAndSignsInThroughTheServiceProcess()
        {
            // A new GUID-named folder on each run, so a socket left behind by an earlier run
            // cannot be picked up.
            var folder = Path.Combine(Path.GetTempPath(), "ipc-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                using (var service = Process.Start(Peer(folder, string.Empty)))
                {
                    try
                    {
                        // Blocks until the service has finished SetupServer; a manager started
                        // earlier could find no server to connect to.
                        Assert.Equal("ready", service.StandardOutput.ReadLine());
                        string[] lines;
                        using (var manager = Process.Start(Peer(folder, "client")))
                        {
                            // Reading to the end before WaitForExit keeps a full output pipe from
                            // stalling the child. RemoveEmptyEntries drops the empty piece after
                            // the final newline.
                            lines = manager.StandardOutput.ReadToEnd().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
                            Assert.True(manager.WaitForExit(20000));
                        }

                        // One entry per Console.WriteLine in RunClient, in the same order, so
                        // adding or reordering a client call means editing this list.
                        Assert.Equal(new[]
                        {
                            "Failed|Transfer error|Retrying|Transfer error|True|True",
                            "True",
                            "False",
                            "RetentionTimeConfiguration",
                            "InvalidCredentials",
                            "Success",
                            "http://vms|DOMAIN|False",
                            "UntrustedCertificate|CN=signaling, O=Test",
                            "Success",
                            "True|True|8443|3082010A",
                        }, lines);
                    }
                    finally
                    {
                        // Ends the service's Console.In.ReadToEnd, after which it closes its
                        // communicator and exits.
                        service.StandardInput.Close();
                        service.WaitForExit(10000);
                    }
                }
            }
            finally
            {
                // Recursive, because the peers may leave files in the folder.
                Directory.Delete(folder, true);
            }
        }

        private static ProcessStartInfo Peer(string folder, string arguments)
        {
            // The assembly path is quoted so a path with spaces stays one argument; empty
            // arguments select service mode.
            var info = new ProcessStartInfo("mono", "\"" + typeof(PeerService).Assembly.Location + "\" " + arguments)
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            // Only the child processes see this folder as their temporary directory; the test
            // process keeps its own.
            info.EnvironmentVariables["TMPDIR"] = folder;
            return info;
        }
    }
}
