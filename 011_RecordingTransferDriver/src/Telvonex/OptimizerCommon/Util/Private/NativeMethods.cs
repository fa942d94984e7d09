/*
 * Windows API declarations for creating, activating, deactivating and releasing activation
 * contexts from a manifest, plus a WinVerifyTrust import.
 */
namespace Telvonex.OptimizerCommon.Util.Private
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// P/Invoke methods and structure definitions for Windows API calls.
    /// </summary>
    internal class NativeMethods
    {
        /// <summary>
        /// Passed to CreateActCtx to create an activation context.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct ACTCTX
        {
            /// <summary>
            /// Fields must keep this order and these types to match the native ACTCTXW layout;
            /// callers set Size to Marshal.SizeOf of this struct, and with Flags left 0 the
            /// optional fields are ignored.
            /// </summary>
            public int Size;
            public uint Flags;
            [MarshalAs(UnmanagedType.LPWStr)] public string Source;
            public ushort ProcessorArchitecture;
            public ushort LangId;
            [MarshalAs(UnmanagedType.LPWStr)] public string AssemblyDirectory;
            public ushort ResourceName;
            [MarshalAs(UnmanagedType.LPWStr)] public string ApplicationName;
        }

        [DllImport("Wintrust.dll", PreserveSig = true, SetLastError = false)]
        public static extern uint WinVerifyTrust(IntPtr hWnd, IntPtr pgActionID, IntPtr pWinTrustData);

        /// <summary>
        /// CharSet.Unicode makes the runtime bind to CreateActCtxW, matching the LPWStr strings;
        /// SetLastError lets callers read the failure code via Marshal.GetLastWin32Error after an
        /// INVALID_HANDLE_VALUE (-1) return.
        /// </summary>
        [DllImport("Kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern IntPtr CreateActCtx(ref ACTCTX actctx);

        [DllImport("Kernel32.dll", SetLastError = true)]
        public static extern bool ActivateActCtx(IntPtr hActCtx, out IntPtr lpCookie);

        [DllImport("Kernel32.dll", SetLastError = true)]
        public static extern bool DeactivateActCtx(uint dwFlags, IntPtr lpCookie);

        [DllImport("Kernel32.dll", SetLastError = true)]
        public static extern bool ReleaseActCtx(IntPtr hActCtx);
    }
}
