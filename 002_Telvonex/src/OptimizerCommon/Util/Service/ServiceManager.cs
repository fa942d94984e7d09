using Telvonex.LoggerRegistryConfig;

namespace Telvonex.OptimizerCommon.Util.Service
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Linq;
    using System.ServiceProcess;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Provides methods for controlling a local Windows Service process.
    /// </summary>
    [Localizable(false)]
    public class ServiceManager : IDisposable
    {
        private readonly string serviceName;
        private readonly ServiceController serviceController;
        private readonly TimeSpan timeout = TimeSpan.FromSeconds(90);

        /// <summary>
        /// Initializes a new instance of the <see cref="ServiceManager"/> class.
        /// </summary>
        /// <param name="serviceName">The service name.</param>
        /// <param name="timeout">The maximum allowed time before service start or stop timeout.</param>
        public ServiceManager(string serviceName, TimeSpan? timeout = null)
        {
            this.serviceName = serviceName;
            this.serviceController = new ServiceController(serviceName);
            if (timeout != null)
            {
                this.timeout = timeout.Value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the service is currently installed.
        /// </summary>
        public bool IsInstalled
        {
            get
            {
                return ServiceController.GetServices().Any(s => s.ServiceName == serviceName);
            }
        }

        /// <summary>
        /// Gets a value indicating whether the service is installed and disabled.
        /// </summary>    
        public bool IsDisabled
        {
            get
            {
                if (this.IsInstalled)
                {
                    this.serviceController.Refresh();
                    if (this.serviceController.StartType == ServiceStartMode.Disabled)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the service is installed and running.
        /// </summary>
        public bool IsRunning
        {
            get
            {
                if (this.IsInstalled)
                {
                    this.serviceController.Refresh();
                    if (this.serviceController.Status == ServiceControllerStatus.Running)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Gets the value of the "LogonAs" property.
        /// </summary>
        public string LogOnAs
        {
            get
            {
                var escapedName = this.serviceName.Replace("\\", "\\\\").Replace("'", "\\'");
                using (var wmiService = new System.Management.ManagementObject("Win32_Service.Name='" + escapedName + "'"))
                {
                    wmiService.Get();
                    return wmiService["StartName"].ToString();
                }
            }
        }

        /// <summary>
        /// Configure Windows default recovery to automatically restart the service.
        /// </summary>
        public void EnableRecovery()
        {
            using (Process proc = new Process())
            {
                var escapedName = this.serviceName.Replace("\"", "\\\"");
                proc.StartInfo.FileName = "sc";
                proc.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                proc.StartInfo.Arguments = $"failure \"{escapedName}\" reset= 0 actions= restart/60000";
                proc.Start();
                proc.WaitForExit();
                if (proc.ExitCode != 0)
                {
                    if (proc.ExitCode == 5)
                    {
                        Log.Error("Failed to enable service recovery (access denied)");
                        return;
                    }

                    throw new Exception($"Exit code was non-zero: {proc.ExitCode}");
                }
            }
        }

        /// <summary>
        /// Starts the service.
        /// </summary>
        /// <param name="ct">Used to cancel the operation.</param>
        /// <returns>An awaitable task.</returns>
        public async Task StartServiceAsync(CancellationToken ct)
        {
            this.serviceController.Refresh();
            if (this.serviceController.Status == ServiceControllerStatus.StopPending)
            {
                await this.WaitForServiceStatusAsync(ServiceControllerStatus.Stopped, this.timeout, ct);
                this.serviceController.Start();
            }
            else if (this.serviceController.Status != ServiceControllerStatus.StartPending && this.serviceController.Status != ServiceControllerStatus.Running)
            {
                this.serviceController.Start();
            }

            await this.WaitForServiceStatusAsync(ServiceControllerStatus.Running, this.timeout, ct);
        }

        /// <summary>
        /// Stops the service.
        /// </summary>
        /// <param name="ct">Used to cancel the operation.</param>
        /// <returns>An awaitable task.</returns>
        public async Task StopServiceAsync(CancellationToken ct)
        {
            this.serviceController.Refresh();
            if (this.serviceController.Status == ServiceControllerStatus.Running)
            {
                this.serviceController.Stop();
            }
            else if (this.serviceController.Status == ServiceControllerStatus.StartPending)
            {
                await this.WaitForServiceStatusAsync(ServiceControllerStatus.Running, this.timeout, ct);
                this.serviceController.Stop();
            }

            await this.WaitForServiceStatusAsync(ServiceControllerStatus.Stopped, this.timeout, ct);
        }

        /// <summary>
        /// Restarts the service.
        /// </summary>
        /// <param name="ct">Used to cancel the operation.</param>
        /// <returns>An awaitable task.</returns>
        public async Task RestartServiceAsync(CancellationToken ct)
        {
            await this.StopServiceAsync(ct);
            await this.StartServiceAsync(ct);
        }

        /// <summary>This code added to correctly implement the disposable pattern.</summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose pattern.
        /// </summary>
        /// <param name="disposing">True if dispose is called by user code, false if called by garbage collector.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.serviceController.Dispose();
            }
        }

        private Task WaitForServiceStatusAsync(ServiceControllerStatus status, TimeSpan timeout, CancellationToken ct)
        {
            return Task.Run(() =>
            {
                var timeoutTime = DateTime.Now + timeout;
                do
                {
                    if (ct.WaitHandle.WaitOne(TimeSpan.FromMilliseconds(100)))
                    {
                        ct.ThrowIfCancellationRequested();
                    }

                    this.serviceController.Refresh();
                }
                while (this.serviceController.Status != status && System.DateTime.Now < timeoutTime);

                if (this.serviceController.Status != status)
                {
                    throw new System.TimeoutException();
                }
            });
        }
    }
}
