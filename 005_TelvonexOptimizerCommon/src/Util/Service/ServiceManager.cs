using System;
using System.Diagnostics;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;

namespace Telvonex.OptimizerCommon.Util.Service
{
    /// <summary>
    /// Class providing way to manipulate and query windows service installed on the system
    /// </summary>
    [System.ComponentModel.Localizable(false)]
    public class ServiceManager : IDisposable
    {
        #region Private Members

        // Name of service to install
        private readonly string serviceName;

        // Service controller
        private readonly ServiceController serviceController;

        private readonly TimeSpan timeout = TimeSpan.FromSeconds(90);

        #endregion

        /// <summary>
        /// Construct from name of windows service
        /// </summary>
        /// <param name="serviceName"></param>
        /// <param name="timeout"></param>
        public ServiceManager(string serviceName, TimeSpan? timeout = null)
        {
            this.serviceName = serviceName;
            serviceController = new ServiceController(serviceName);

            if (timeout.HasValue)
            {
                this.timeout = timeout.Value;
            }
        }

        #region Queries

        /// <summary>
        /// Check if service is installed on this system
        /// </summary>
        public bool IsInstalled => ServiceController.GetServices().Any(s => s.ServiceName == serviceName);

        /// <summary>
        /// Check if service is disabled
        ///
        /// Service startup is disabled
        /// </summary>
        public bool IsDisabled
        {
            get
            {
                if (IsInstalled)
                {
                    serviceController.Refresh();

                    if (serviceController.StartType == ServiceStartMode.Disabled)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Check if service is setup for manual start
        /// </summary>
        public bool IsManualStart
        {
            get
            {
                if (IsInstalled)
                {
                    serviceController.Refresh();

                    if (serviceController.StartType == ServiceStartMode.Manual)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Check if service is in a running state.
        ///
        /// Will return false for all other states: Starting, Pausing ... etc
        /// </summary>
        public bool IsRunning
        {
            get
            {
                if (IsInstalled)
                {
                    serviceController.Refresh();

                    if (serviceController.Status == ServiceControllerStatus.Running)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Determines what account the service if running as.
        ///
        /// E.g. NT/system or NT/Networkservice
        /// </summary>
        public string LogOnAs
        {
            get
            {
                string escapedName = serviceName.Replace("\\", "\\\\").Replace("'", "\\'");
                using (var result = new System.Management.ManagementObject("Win32_Service.Name='" + escapedName + "'"))
                {
                    result.Get();
                    return result["StartName"].ToString();
                }
            }
        }
        #endregion

        /// <summary>
        /// Configures service recovery so that the service is restarted 60 seconds after a failure.
        /// </summary>
        public void EnableRecovery()
        {
            using (Process process = new Process())
            {
                process.StartInfo.FileName = "sc";
                process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                process.StartInfo.Arguments = string.Format(@"failure ""{0}"" reset= 0 actions= restart/60000", serviceName.Replace("\"", string.Empty));
                process.Start();
                process.WaitForExit();

                if (process.ExitCode != 0)
                {
                    if (process.ExitCode == 5)
                    {
                        // Tolerant failure mode: If we are not port of the administrator group then
                        // we cannot set this, but it is not a mandatory setting for configuring and
                        // running the service successfully.
                        Telvonex.LoggerRegistryConfig.Log.Error("Failed to enable service recovery (access denied)");
                    }
                    else
                    {
                        throw new Exception("Exit code was non-zero: " + process.ExitCode.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Asynchronously start service and wait for the service to start
        /// </summary>
        /// <returns>Awaitable task</returns>
        public async Task StartServiceAsync(CancellationToken ct)
        {
            serviceController.Refresh();

            if (serviceController.Status == ServiceControllerStatus.StopPending)
            {
                // Wait to complete shutdown and then start
                await WaitForServiceStatusAsync(ServiceControllerStatus.Stopped, timeout, ct);
                serviceController.Start();
            }
            else if (serviceController.Status != ServiceControllerStatus.StartPending && serviceController.Status != ServiceControllerStatus.Running)
            {
                // Start service if it is currently stopping or stopped
                serviceController.Start();
            }

            // Wait for completion
            await WaitForServiceStatusAsync(ServiceControllerStatus.Running, timeout, ct);
        }

        /// <summary>
        /// Asynchronously stop service and wait for the service to stop
        /// </summary>
        /// <returns>Awaitable task</returns>
        public async Task StopServiceAsync(CancellationToken ct)
        {
            serviceController.Refresh();

            if (serviceController.Status == ServiceControllerStatus.Running)
            {
                // Stop service
                serviceController.Stop();
            }
            else if (serviceController.Status == ServiceControllerStatus.StartPending)
            {
                // Wait and the stop
                await WaitForServiceStatusAsync(ServiceControllerStatus.Running, timeout, ct);
                serviceController.Stop();
            }

            // Wait for completion
            await WaitForServiceStatusAsync(ServiceControllerStatus.Stopped, timeout, ct);
        }

        public async Task RestartServiceAsync(CancellationToken ct)
        {
            await StopServiceAsync(ct);
            await StartServiceAsync(ct);
        }

        /// <summary>
        /// Dispose this object
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose of object data
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                serviceController.Dispose();
            }
        }

        /// <summary>
        /// Async wait for service to reach specific state
        /// </summary>
        /// <param name="targetStatus">State to wait for</param>
        /// <param name="timeout">Time out</param>
        /// <returns>Task to await</returns>
        /// <exception cref="TimeoutException">Thrown when time out value has elapsed</exception>
        private Task WaitForServiceStatusAsync(ServiceControllerStatus targetStatus, TimeSpan timeout, CancellationToken ct)
        {
            return Task.Run(() =>
            {
                bool transitRegistered = false;
                DateTime timeoutDate = DateTime.Now + timeout;

                do
                {
                    // Wait a short time
                    if (ct.WaitHandle.WaitOne(TimeSpan.FromMilliseconds(100)))
                    {
                        ct.ThrowIfCancellationRequested();
                    }

                    serviceController.Refresh();

                    if (serviceController.Status == ServiceControllerStatus.StartPending || serviceController.Status == ServiceControllerStatus.StopPending)
                    {
                        transitRegistered = true;
                    }

                    if (targetStatus == ServiceControllerStatus.Running)
                    {
                        // Has service transitioned to stop whuile it was starting
                        // this is the sign that something is wrong with the configuration
                        if (transitRegistered && serviceController.Status == ServiceControllerStatus.Stopped)
                        {
                            throw new Exception("Service failed to enter running state");
                        }
                    }
                }
                while (serviceController.Status != targetStatus && DateTime.Now < timeoutDate);


                // In case that not target status was reached by timeout the throw an exception
                if (serviceController.Status != targetStatus)
                {
                    throw new System.TimeoutException();
                }
            });
        }
    }
}
