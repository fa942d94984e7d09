/*
 * Maps an installer phase name in the first argument to an ordered list of described actions and
 * runs them, either silently or through TaskWindow. Before upgrade or removal it stops the camera
 * service, kills the tray manager and stops the recording services. After install it starts them
 * again in roughly the reverse order, and after removal it deletes application data and restarts
 * the recording services. The exit code reports the outcome: 0 on success, -1 for missing or
 * unknown arguments, and -2 when an action failed or the window was cancelled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Windows.Forms;
using System.Threading;
using System.Threading.Tasks;
using Telvonex.BodyWornCamera;
using Telvonex.OptimizerCommon.Util.Service;
using System.IO;

namespace UpgradeTasks
{
    static class Program
    {
        /// <summary>
        /// Process name polled after stopping the recording services; shutdown continues only once
        /// no instance is still running.
        /// </summary>
        private static readonly string DriverFrameworkProcess = "videoos.io.drivers.driverframeworkprocess";
        /// <summary>
        /// Used only to kill the camera service process when stopping it through the service
        /// manager throws.
        /// </summary>
        private static readonly string serviceExecutable = "BodyWornCameraService";
        private static readonly string trayAppExecutable = "BodyWornCameraManager";
        private static readonly string recServer = "VMS recording server";
        /// <summary>
        /// Captured once from the working directory the helper was launched in; StartManager starts
        /// the tray app from there.
        /// </summary>
        private static string trayAppDirectory = Environment.CurrentDirectory;
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            if (args.Length == 0)
            {
                Log("No input args");
                Environment.Exit(-1);
                return;
            }

            bool silent = false;
            var action = args[0];
            // Any second argument other than "/silent" shows the window.
            if (args.Length > 1)
            {
                silent = args[1] == "/silent";
            }

            List<ActionDefinition> actionList = new List<ActionDefinition>(); 
            switch (action)
            {
                // Both phases share the same stop sequence, with a one-second pause as the last
                // step.
                case "BeforeUpgrade":
                case "BeforeUninstall":
                    actionList.Add(new ActionDefinition(StopBodyWornService, "Stopping service"));
                    actionList.Add(new ActionDefinition(CloseManager, "Closing manager"));
                    actionList.Add(new ActionDefinition(StopRecordingServices, $"Stopping {recServer}"));
                    actionList.Add(new ActionDefinition(WaitOneSec, "Finishing up"));
                    break;
                    
                case "AfterInstall":
                    actionList.Add(new ActionDefinition(StartRecordingServices, $"Restarting {recServer}"));
                    actionList.Add(new ActionDefinition(StartManager, $"Starting manager"));
                    actionList.Add(new ActionDefinition(StartBodyWornService, "Starting service"));
                    break;

                case "AfterUninstall":
                    actionList.Add(new ActionDefinition(ClearApplicationData, "Clearing application data"));
                    actionList.Add(new ActionDefinition(StartRecordingServices, $"Restarting {recServer}"));
                    break;

                case "VerifyEnvironment":
                    actionList.Add(new ActionDefinition(VerifyEnvironment, $"Verify environment"));
                    break;

                default:
                    //not handled
                    break;
            }

            int exitCode;
            // Unknown phase names fall through the switch with an empty list and exit with -1.
            if (actionList.Count == 0)
            {
                Log($"Unsupported action: {action}" );
                exitCode = -1;
            }
            else
            {
                if (silent)
                {
                    exitCode = RunActionList(actionList);
                }
                else
                {
                    var softwareUpdateUI = new TaskWindow(actionList);
                    Application.Run(softwareUpdateUI);

                    // Anything other than OK, such as a cancel or a failed action, maps to -2.
                    if (softwareUpdateUI.DialogResult == DialogResult.OK)
                    {
                        exitCode = 0;
                    }
                    else
                    {
                        exitCode = -2;
                    }
                }
            }
            Log($"Upgrade tasks completed (exit code: {exitCode})");
            Environment.Exit(exitCode);
        }

        /// <summary>
        /// Runs the actions on the calling thread with no way to cancel and stops at the first one
        /// that throws, so the later actions never run.
        /// </summary>
        private static int RunActionList(List<ActionDefinition> actionList)
        {
            foreach (var actionDefinition in actionList)
            {
                try
                {
                    actionDefinition.Action.Invoke(CancellationToken.None);
                }
                catch (Exception e)
                {
                    Log($"Action failed: {actionDefinition.Description}: {e.Message}");
                    return -2;
                }
            }
            return 0;
        }

        private static void StartBodyWornService(CancellationToken ct)
        {
            Log("Starting service...");

            var serviceManager = new ServiceManager(Constants.ServiceName, null);

            // A missing service is not a failure, so the remaining actions still run.
            if (!serviceManager.IsInstalled)
            {
                Log("Service not installed");
                return;
            }

            // Wait rethrows a failed start wrapped in an AggregateException, which fails this
            // action.
            serviceManager.StartServiceAsync(ct).Wait();

            Log("Service started");
        }

        private static void StopBodyWornService(CancellationToken ct)
        {
            Log("Stopping service...");
            try
            { 
                var serviceManager = new ServiceManager(Constants.ServiceName, null);

                if (!serviceManager.IsInstalled)
                {
                    Log("Service not installed");
                    return;
                }

                serviceManager.StopServiceAsync(ct).Wait();
            }
            catch (Exception e)
            {
                // Any failure, including one from construction or the install check, falls back to
                // killing the service executable; "Service stopped" is logged either way.
                Log($"Failed to stop service. {e.Message}");
                KillProcess(serviceExecutable);
            }

            Log("Service stopped");
        }


        private static void StartRecordingServices(CancellationToken ct)
        {
            Log($"Starting VMS recording service...");

            // ForEach goes in list order, and an exception from one service stops the rest from
            // being started.
            Constants.RecServiceNameList.ForEach((name) => StartRecordingService(name, ct));

            Log($"VMS recording service started");
        }

        private static void StopRecordingServices(CancellationToken ct)
        {
            Log("Stopping VMS recording service...");

            Constants.RecServiceNameList.ForEach((name) => StopRecordingService(name, ct));

            Log("VMS recording service stopped");

            Log("Waiting for processes exits...");
            // Blocks until no driver framework process remains, polling once per second;
            // cancelling the token ends the wait with an exception.
            WaitForProcessesByNameToExitAsync(DriverFrameworkProcess, ct).Wait();
            Log("All processes closed");
        }

        private static void StartRecordingService(string serviceName, CancellationToken ct)
        {
            var serviceManager = new ServiceManager(serviceName, TimeSpan.FromMinutes(5));

            if (!serviceManager.IsInstalled)
            {
                return;
            }

            // Disabled services are left alone rather than started.
            if (serviceManager.IsDisabled)
            {
                Log($"{serviceName} disabled");
                return;
            }

            // A running service is restarted instead of started, and this path skips the
            // five-second pause below.
            if (serviceManager.IsRunning)
            {
                serviceManager.RestartServiceAsync(ct).Wait();
                return;
            }

            serviceManager.StartServiceAsync(ct).Wait();

            // Fixed five-second pause after a fresh start, before the next service or action.
            Thread.Sleep(5000);
        }

        private static void StopRecordingService(string serviceName, CancellationToken ct)
        {
            var serviceManager = new ServiceManager(serviceName, TimeSpan.FromMinutes(5));

            if (!serviceManager.IsInstalled)
            {
                return;
            }

            if (serviceManager.IsDisabled)
            {
                Log($"{serviceName} disabled");
                return;
            }

            serviceManager.StopServiceAsync(ct).Wait();
        }     


        private static void StartManager(CancellationToken ct)
        {
            // The path is the captured directory plus the executable name, with no extension
            // appended.
            Process.Start(trayAppDirectory + "\\" + trayAppExecutable);
        }
        private static void CloseManager(CancellationToken ct)
        {
            Log("Closing Manager...");
            // Logs "Manager closed" even when no manager process was found.
            KillProcess(trayAppExecutable);
            Log("Manager closed");
        }

        private static void VerifyEnvironment(CancellationToken ct)
        {
            Log("Verifying environment...");
            // Passes if at least one listed recording service is installed; otherwise the thrown
            // exception fails the action, giving exit code -2.
            if (!Constants.RecServiceNameList.Any((name) => new ServiceManager(name, null).IsInstalled))
            {
                throw new Exception("No recording service not installed");
            }
            Log("OK");
        }

        private static void ClearApplicationData(CancellationToken ct)
        {
            try
            {
                // Deletes the directory and everything under it; failures such as a missing
                // directory are logged and swallowed so the recording services are still
                // restarted.
                Directory.Delete(Constants.ApplicationDataDirectory, true);
            }
            catch (Exception e)
            {
                Log($"Failed to clear application data: {e.Message}");
            }
        }

        private static void WaitOneSec(CancellationToken ct)
        {
            // Ignores the token, so a cancel cannot shorten this pause.
            Task.Delay(1000).Wait();
        }
        private static async Task WaitForProcessesByNameToExitAsync(string processName, CancellationToken ct)
        {
            // The loop also ends when every matching process has already exited, not only when
            // none are listed.
            while (Process.GetProcessesByName(processName)
                .Any(p => !p.HasExited))
            {
                // Passing the token makes a cancel throw out of the delay instead of looping
                // again.
                await Task.Delay(TimeSpan.FromSeconds(1), ct);
            }
        }

        private static void KillProcess(string processName)
        {
            Log($"Killing process \"{processName}\"");
            var processList = Process.GetProcessesByName(processName);
            if (processList.Length == 0)
            {
                Log($"Could not find any processes with the name: {processName}");
                return;
            }
            // Every instance with the name is killed; a failure on one is logged and the loop
            // continues, so a failed kill never makes this method throw.
            foreach (Process proc in processList)
            {
                try
                {
                    proc.Kill();
                }
                catch (Exception e)
                {
                    Log($"Could not kill process {processName}. {e.Message}");
                }
            }
        }

        private static void Log(string text)
        {
            // The fixed prefix lets the helper's lines be picked out of shared trace output.
            Trace.WriteLine($"BodyWornInstaller: {text}");
        }
    }
}
