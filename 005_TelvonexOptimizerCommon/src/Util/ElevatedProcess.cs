using Telvonex.LoggerRegistryConfig;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Security.Permissions;

namespace Telvonex.OptimizerCommon.Util
{
    [Localizable(false)]
    public class ElevatedProcess : IDisposable
    {
        private Process target;

        public ElevatedProcess(ISynchronizeInvoke synchronizingObject = null)
        {
            Process sourceProcess = Process.GetCurrentProcess();
            target = new Process();
            target.StartInfo = sourceProcess.StartInfo;
            // The program's own assembly: under Mono the main module is the runtime, not the program.
            target.StartInfo.FileName = System.Reflection.Assembly.GetEntryAssembly().Location;
            target.StartInfo.WorkingDirectory = Path.GetDirectoryName(target.StartInfo.FileName);
            target.StartInfo.UseShellExecute = true;
            target.StartInfo.Verb = "runas";
            target.SynchronizingObject = synchronizingObject;
        }

        public event EventHandler OnExit
        {
            add
            {
                target.EnableRaisingEvents = true;

                target.Exited += value;
            }
            remove => target.Exited -= value;
        }

        [PermissionSet(SecurityAction.LinkDemand, Name = "FullTrust")]
        public bool Start(string arguments)
        {
            target.StartInfo.Arguments = arguments;

            try
            {
                target.Start();
            }
            catch (Win32Exception ex)
            {
                if (ex.NativeErrorCode == 1223)
                {
                    // ERROR_CANCELLED
                    // The user did not allow the application to run with elevated privileges
                    return false;
                }

                throw;
            }

            return true;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                target.Dispose();
            }
        }
    }
}
