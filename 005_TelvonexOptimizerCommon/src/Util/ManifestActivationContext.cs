using Telvonex.LoggerRegistryConfig;
using Telvonex.OptimizerCommon.Util.Private;
using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Telvonex.OptimizerCommon.Util
{
    // This class can be used to render a single-file application executable independent (fully xcopyable)
    // Allows a single-file application process to load a specific version of COM dll through a customizable manifest
    // Cannot deal with .NET Framework assemblies, does not yet take the .NET config manager into account
    [Localizable(false)]
    public class ManifestActivationContext : IDisposable
    {
        private readonly IntPtr handle;
        private readonly IntPtr cookie;

        public ManifestActivationContext(string manifestFile, bool relativeFromExecutingAssembly = false)
        {
            if (relativeFromExecutingAssembly)
            {
                manifestFile = $"{GetExecutingAssemblyDirectory()}\\{manifestFile}";
            }

            if (!File.Exists(manifestFile))
            {
                throw new Exception("Manifest file not found: " + manifestFile);
            }

            var data = new NativeMethods.ACTCTX
            {
                Source = manifestFile,
                Size = Marshal.SizeOf(typeof(NativeMethods.ACTCTX))
            };

            handle = NativeMethods.CreateActCtx(ref data);

            if (handle == new IntPtr(-1))
            {
                throw new Exception($"Failed to create context. Error: {Marshal.GetLastWin32Error()}");
            }

            if (!NativeMethods.ActivateActCtx(handle, out cookie))
            {
                var error = Marshal.GetLastWin32Error();
                NativeMethods.ReleaseActCtx(handle);
                throw new Exception($"Failed to activate context. Error: {error}");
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
                if (!NativeMethods.DeactivateActCtx(0, cookie))
                {
                    // ReSharper disable once LocalizableElement
                    Log.Error($"Failed to deactivate context. Error: {Marshal.GetLastWin32Error()}");
                }

                if (!NativeMethods.ReleaseActCtx(handle))
                {
                    // ReSharper disable once LocalizableElement
                    Log.Error($"Failed to release context. Error: {Marshal.GetLastWin32Error()}");
                }
            }
        }

        private string GetExecutingAssemblyDirectory()
        {
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        }
    }
}
