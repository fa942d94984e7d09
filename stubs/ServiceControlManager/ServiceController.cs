/*
 * Stands in for the Windows service control manager (SCM) behind
 * System.ServiceProcess.ServiceController, which Mono does not implement on Unix; only the members
 * that ServiceManager (005) calls. An installed service is a key under
 * HKLM\SYSTEM\CurrentControlSet\Services\<name> with an ImagePath (the service's exe and its
 * arguments), a DisplayName and a Start value (2 automatic, 3 manual, 4 disabled), as on Windows;
 * Mono keeps the registry in files. A service runs under mono-service, which keeps its process id in the lock file
 * <temp>/<name, spaces as _>.lock: the service runs while that process lives. mono-service runs the
 * first service the exe defines.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Win32;

[assembly: AssemblyVersion("4.0.0.0")]

namespace System.ServiceProcess
{
    public enum ServiceControllerStatus
    {
        Stopped = 1,
        StartPending = 2,
        StopPending = 3,
        Running = 4,
        ContinuePending = 5,
        PausePending = 6,
        Paused = 7
    }

    public enum ServiceStartMode
    {
        Boot = 0,
        System = 1,
        Automatic = 2,
        Manual = 3,
        Disabled = 4
    }

    public class ServiceController : IDisposable
    {
        private const string ServicesKey = @"SYSTEM\CurrentControlSet\Services\";

        private ServiceControllerStatus status;
        private ServiceStartMode startType;

        public ServiceController(string name)
        {
            ServiceName = name;
        }

        public string ServiceName { get; }

        public ServiceControllerStatus Status
        {
            get
            {
                Refresh();
                return status;
            }
        }

        public ServiceStartMode StartType
        {
            get
            {
                Refresh();
                return startType;
            }
        }

        /// <summary>The process id mono-service writes for the service.</summary>
        public string LockFile => Path.Combine(Path.GetTempPath(), ServiceName.Replace(' ', '_') + ".lock");

        public static ServiceController[] GetServices()
        {
            using (var services = Registry.LocalMachine.OpenSubKey(ServicesKey))
            {
                return services == null
                    ? new ServiceController[0]
                    : services.GetSubKeyNames().Where(IsInstalled).Select(name => new ServiceController(NameOf(name))).ToArray();
            }
        }

        public void Refresh()
        {
            using (var key = OpenServiceKey())
            {
                startType = (ServiceStartMode)Convert.ToInt32(key.GetValue("Start", (int)ServiceStartMode.Manual));
            }

            status = RunningProcess() != null ? ServiceControllerStatus.Running : ServiceControllerStatus.Stopped;
        }

        public void Start()
        {
            string imagePath;
            using (var key = OpenServiceKey())
            {
                imagePath = (string)key.GetValue("ImagePath");
            }

            if (StartType == ServiceStartMode.Disabled)
            {
                throw new InvalidOperationException($"Cannot start service {ServiceName}: it is disabled.");
            }

            // The service gets the framework's own System.ServiceProcess (ServiceBase), not this one.
            // It runs in a folder of no program's own, as the SCM's in System32: mono-service loads
            // the assemblies that the working folder holds before those beside the service.
            var info = new ProcessStartInfo("mono-service", $"-l:{LockFile} {imagePath}") { UseShellExecute = false, WorkingDirectory = "/" };
            info.EnvironmentVariables.Remove("MONO_PATH");
            // As the SCM's, the start returns once the service's process is launched; the caller
            // waits for the status.
            Process.Start(info).Dispose();
        }

        public void Stop()
        {
            var process = RunningProcess() ?? throw new InvalidOperationException($"Cannot stop service {ServiceName}: it is not running.");
            using (var kill = Process.Start(new ProcessStartInfo("kill", "-TERM " + process.Id) { UseShellExecute = false }))
            {
                kill.WaitForExit();
            }
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// The service's name: the key's name, whose case Mono's registry does not keep; the
        /// DisplayName gives it back when the two differ only in case.
        /// </summary>
        private static string NameOf(string keyName)
        {
            using (var key = Registry.LocalMachine.OpenSubKey(ServicesKey + keyName))
            {
                var displayName = key.GetValue("DisplayName") as string;
                return string.Equals(displayName, keyName, StringComparison.OrdinalIgnoreCase) ? displayName : keyName;
            }
        }

        private static bool IsInstalled(string name)
        {
            using (var key = Registry.LocalMachine.OpenSubKey(ServicesKey + name))
            {
                return key?.GetValue("ImagePath") != null;
            }
        }

        private RegistryKey OpenServiceKey()
        {
            if (!IsInstalled(ServiceName))
            {
                throw new InvalidOperationException($"Service {ServiceName} was not found on computer '.'.");
            }

            return Registry.LocalMachine.OpenSubKey(ServicesKey + ServiceName);
        }

        private Process RunningProcess()
        {
            if (!File.Exists(LockFile) || !int.TryParse(File.ReadAllText(LockFile).Trim(), out var id))
            {
                return null;
            }

            try
            {
                var process = Process.GetProcessById(id);
                return process.HasExited ? null : process;
            }
            catch (ArgumentException)
            {
                return null;
            }
        }
    }
}
