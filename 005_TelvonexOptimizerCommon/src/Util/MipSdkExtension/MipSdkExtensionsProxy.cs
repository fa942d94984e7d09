/*
 * Keeps one remoting proxy per caller-chosen instance id, each backed by its own companion
 * extensions process. InitAsync returns a cached proxy, or starts the executable with a fresh GUID
 * port name and this process id. It then waits until the process reports on standard output that
 * communications started, connects a client and polls until the client answers. IsInitialized and
 * Close remove entries whose link fails with a RemotingException, so a later InitAsync starts a
 * new process for that id.
 */
using Telvonex.LoggerRegistryConfig;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

namespace Telvonex.OptimizerCommon.Util.MipSdkExtension
{
    [System.ComponentModel.Localizable(false)]
    public static class MipSdkExtensionsProxy
    {
        /// <summary>
        /// Keyed by instance id; an entry is added only after its process started and answered a
        /// Status call.
        /// </summary>
        private static Dictionary<string, MipSdkExtensions.Definitions.IMipSdkExtensions> instances = new Dictionary<string, MipSdkExtensions.Definitions.IMipSdkExtensions>();

        public static bool IsInitialized(string instanceId)
        {
            if (!instances.TryGetValue(instanceId, out var proxyExtension))
            {
                return false;
            }

            // Reading Status is a round trip to the companion; only a RemotingException marks the
            // link as dead, and other exceptions reach the caller.
            try
            {
                // Use status to test if link is OK
                var status = proxyExtension.Status;
            }
            catch (System.Runtime.Remoting.RemotingException)
            {
                instances.Remove(instanceId);
                return false;
            }

            return true;
        }

        public static MipSdkExtensions.Definitions.IMipSdkExtensions GetInstance(string instanceId)
        {
            // Unlike IsInitialized, this does not probe the link, so a dead proxy is still
            // returned.
            if (!instances.TryGetValue(instanceId, out var proxyExtension))
            {
                throw new InvalidOperationException("Not initialized");
            }

            return proxyExtension;
        }

        public static async Task<MipSdkExtensions.Definitions.IMipSdkExtensions> InitAsync(string instanceId)
        {
            // Early out if already setup.
            if (instances.TryGetValue(instanceId, out var instance))
            {
                return instance;
            }

            // A new GUID for each launch gives each companion its own IPC port name.
            string communicationPort = Guid.NewGuid().ToString();

            Process process = await StartCompanionProcessAsync(communicationPort);
            try
            {
                // The dictionary is written only after setup succeeds, so a failed attempt leaves
                // no entry for the id.
                instances[instanceId] = await SetupCommunicationsAsync(process, communicationPort);
                return instances[instanceId];
            }
            catch (Exception)
            {
                // The companion is killed on any setup failure so no unconnected process is left
                // running; the exception is then rethrown to the caller.
                if (!process.HasExited) process.Kill();
                throw;
            }
        }

        public static void CloseAll()
        {
            // The keys are copied first because Close removes entries, which would break
            // enumeration of the live key collection.
            instances.Keys.ToList().ForEach(i => Close(i));
        }

        public static void Close(string instanceId)
        {
            try
            {
                if (!instances.TryGetValue(instanceId, out var instance))
                {
                    return;
                }

                // Asks the companion to shut down; a RemotingException here, for example when it
                // has already exited, is ignored.
                instance.Exit();
            }
            catch (System.Runtime.Remoting.RemotingException)
            {
            }
            finally
            {
                // Runs on every path, including a missing id, so the entry is removed even when
                // Exit threw.
                instances.Remove(instanceId);
            }
        }

        private static async Task<Process> StartCompanionProcessAsync(string communicationPort)
        {
            int currentProcessId = Process.GetCurrentProcess().Id;
            // The arguments are the port name and then this process id, separated by a space.
            string workerArguments = string.Format("{0} {1}", communicationPort, currentProcessId);
            string workerExecutable = Definitions.MipSdkExtensionsExe;
            Log.Debug("Starting MIP SDK Extensions process. " + workerExecutable + " " + workerArguments);

            // Completed by whichever comes first: the started message (true) or process exit
            // (false); TrySetResult ignores the later one. The value itself is not read; the
            // HasExited check below decides the outcome.
            var communicationTaskCompletionSource = new TaskCompletionSource<bool>();

            Process process = new Process();
            process.StartInfo.FileName = workerExecutable;
            process.StartInfo.Arguments = workerArguments;
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.RedirectStandardError = true;
            // Required for the Exited event to be raised.
            process.EnableRaisingEvents = true;
            process.Exited += (sender, args) => communicationTaskCompletionSource.TrySetResult(false);
            process.OutputDataReceived += new DataReceivedEventHandler(
                (sender, args) =>
                {
                    // Lines that arrive after completion are ignored; only a line containing the
                    // started marker completes the wait.
                    if (!string.IsNullOrEmpty(args.Data) && !communicationTaskCompletionSource.Task.IsCompleted)
                    {
                        if (args.Data.Contains(MipSdkExtensions.Definitions.Constants.CommunicationsStartedMessage))
                        {
                            communicationTaskCompletionSource.TrySetResult(true);
                        }
                    }
                });

            process.Start();
            // Asynchronous reading must begin for OutputDataReceived to be raised; the handlers
            // were attached before Start, so no early line is missed.
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();

            // The wait ends only when the marker appears or the process exits.
            await communicationTaskCompletionSource.Task.ConfigureAwait(false);

            // Covers the exit path, and also a process that printed the marker and then exited.
            if (process.HasExited)
            {
                throw new Exception($"Error starting MIP SDK Extension process. Error code: {process.ExitCode}");
            }

            return process;
        }

        private static async Task<MipSdkExtensions.Definitions.IMipSdkExtensions> SetupCommunicationsAsync(Process process, string communicationPort)
        {
            // Init access
            MipSdkExtensionsIpcCommunicator communicator = new MipSdkExtensionsIpcCommunicator(communicationPort);
            MipSdkExtensions.Definitions.IMipSdkExtensions mipSdkExtensions = communicator.SetupClient();

            Stopwatch stopWatch = Stopwatch.StartNew();
            // Polls about every 100 ms: each pass waits first and then reads Status, and the first
            // successful read ends the loop.
            while (!process.HasExited)
            {
                await Task.Delay(100);

                try
                {
                    // Test connection
                    var _ = mipSdkExtensions.Status;
                    break;
                }
                catch (Exception)
                {
                    // Failures are retried until 5 seconds have passed since the client was
                    // created; the first failure after that is rethrown unchanged.
                    if (stopWatch.Elapsed > TimeSpan.FromSeconds(5))
                    {
                        throw;
                    }

                    Log.Debug("Failed to setup process communications. Retrying...");
                }
            }

            // Reached either after a successful probe or when the loop stopped because the process
            // exited.
            if (process.HasExited)
            {
                throw new Exception($"MIP SDK Extension process exited during communication setup. Error code: {process.ExitCode}");
            }

            return mipSdkExtensions;
        }
    }
}
