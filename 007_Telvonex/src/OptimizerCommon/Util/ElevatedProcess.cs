using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Security.Permissions;

namespace Telvonex.OptimizerCommon.Util {
    /// <summary>
    /// Encapsulation of <see cref="System.Diagnostics.Process"/> that runs as a process with elevated permissions.
    /// </summary>
    [Localizable(false)]
    class ElevatedProcess : IDisposable {
        Process target;

        /// <summary>
        /// Create a new <see cref="ElevatedProcess"/> that can be started with the same <see cref="System.Diagnostics.ProcessStartInfo"/> as as the current instance.</summary>
        /// <param name="synchronizingObject">The <see cref="ISynchronizeInvoke"/> to marshal <see cref="System.Diagnostics.Process.Exited"/> event to.</param>
        public ElevatedProcess(ISynchronizeInvoke synchronizingObject = null) {
            var currentProcess = Process.GetCurrentProcess();

            target = new Process();
            target.StartInfo = currentProcess.StartInfo;

            target.StartInfo.FileName = currentProcess.MainModule.FileName;
            target.StartInfo.WorkingDirectory = Path.GetDirectoryName(currentProcess.MainModule.FileName);
            target.StartInfo.UseShellExecute = true;
            target.StartInfo.Verb = "runas";

            target.SynchronizingObject = synchronizingObject;
        }

        /// <summary>Event raised when this process exits.</summary>
        public event EventHandler OnExit {
            add {
                target.EnableRaisingEvents = true;
                target.Exited += value;
            }
            remove {
                target.Exited -= value;
            }
        }

        /// <summary>
        /// Starts a process with extra command line arguments.
        /// </summary>
        /// <param name="arguments">Command line arguments for the process.</param>
        /// <returns>True if process was started, false if the user canceled.</returns>
        [PermissionSet(SecurityAction.LinkDemand, Name = "FullTrust")]
        public bool Start(string arguments) {
            target.StartInfo.Arguments = arguments;

            // Start the process; a user cancel gives native error 1223.
            try {
                target.Start();
            }
            catch (Win32Exception e) {
                if (e.NativeErrorCode == 1223)
                    return false;
                else
                    throw;
            }

            return true;
        }

        /// <inheritdoc/>
        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose of this instance.
        /// </summary>
        /// <param name="disposing">True if Dispose() was called, false if the finalizer was called.</param>
        protected virtual void Dispose(bool disposing) {
            if (disposing) {
                target.Dispose();
            }
        }
    }
}
