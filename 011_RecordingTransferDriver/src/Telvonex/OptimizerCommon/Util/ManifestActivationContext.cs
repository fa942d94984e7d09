namespace Telvonex.OptimizerCommon.Util
{
    using System;
    using System.ComponentModel;
    using System.IO;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using Private;

    /// <summary>
    /// Creates an activation context for 'manifestFile'. While it remains in scope, all code in
    /// the same thread will run in the activation context created. This is implemented by P/Invoking into Windows
    /// API and using its activation context API, in Kernel32.dll
    /// </summary>
    [Localizable(false)]
    internal class ManifestActivationContext : IDisposable
    {
        private IntPtr handle;
        private IntPtr cookie;

        /// <summary>
        /// Creates an activation context for 'manifestFile'. While it remains in scope, all code in
        /// the same thread will run in the activation context created. This is implemented by P/Invoking into Windows
        /// API and using its activation context API, in Kernel32.dll
        /// </summary>
        /// <param name="manifestFile">Path to manifest file.</param>
        /// <param name="relativeFromExecutingAssembly">If 'true', 'manifestFile' will be treated as relative to the
        /// executing assembly. If 'false', 'manifestFile' is treated not relatively. </param>
        /// <exception cref="System.Exception">If 'manifestFile' does not point to an existing file or some error occurred during
        /// attempts to create the context, an exception is thrown.</exception>
        public ManifestActivationContext(string manifestFile, bool relativeFromExecutingAssembly = false)
        {
            if (relativeFromExecutingAssembly)
            {
                manifestFile = this.GetExecutingAssemblyDirectory() + "\\" + manifestFile;
            }

            if (!File.Exists(manifestFile))
            {
                throw new Exception("Manifest file not found: " + manifestFile);
            }

            var actCtx = new NativeMethods.ACTCTX();
            actCtx.Source = manifestFile;
            actCtx.Size = Marshal.SizeOf(typeof(NativeMethods.ACTCTX));
            handle = NativeMethods.CreateActCtx(ref actCtx);

            if (handle == new IntPtr(-1))
            {
                throw new Exception(string.Format("Failed to create context. Error: {0}", Marshal.GetLastWin32Error()));
            }

            if (!NativeMethods.ActivateActCtx(handle, out cookie))
            {
                var error = Marshal.GetLastWin32Error();
                NativeMethods.ReleaseActCtx(handle);
                throw new Exception(string.Format("Failed to activate context. Error: {0}", error));
            }
        }

        ~ManifestActivationContext()
        {
            Dispose(false);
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
                if (!NativeMethods.DeactivateActCtx((uint)0, this.cookie))
                {
                    throw new Exception(string.Format("Failed to deactivate context. Error: {0}", Marshal.GetLastWin32Error()));
                }

                if (!NativeMethods.ReleaseActCtx(this.handle))
                {
                    throw new Exception(string.Format("Failed to release context. Error: {0}", Marshal.GetLastWin32Error()));
                }
            }
        }

        private string GetExecutingAssemblyDirectory()
        {
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        }
    }
}
