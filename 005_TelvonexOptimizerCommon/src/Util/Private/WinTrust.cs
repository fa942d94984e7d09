/*
 * Builds the native argument blocks for a WinVerifyTrust file check and frees the unmanaged memory
 * behind them. A WINTRUST_FILE_INFO allocates its path and an optional subject GUID. A
 * WINTRUST_DATA made from it copies it into a new CoTaskMem block, registered in a static
 * dictionary keyed by that file info. Disposing the file info frees that copy and its own blocks,
 * so the file info must outlive the WINTRUST_DATA and be disposed only after the verify call.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Telvonex.OptimizerCommon.Util.Private
{
    /// <summary>
    /// The structures WinVerifyTrust (<see cref="NativeMethods.WinVerifyTrust"/>) takes to verify
    /// the signature of a file, without any user interface or revocation check.
    /// </summary>
    internal static class WinTrust
    {
        /// <summary>
        /// Native values for the WINTRUST_DATA fields they initialise; WtdChoiceFile selects the
        /// union member that points to a WINTRUST_FILE_INFO, which the fileInfo field below fills.
        /// </summary>
        private const uint WtdUiNone = 2;
        private const uint WtdRevokeNone = 0;
        private const uint WtdChoiceFile = 1;
        private const uint WtdStateActionIgnore = 0;
        private const uint WtdRevocationCheckNone = 0x10;

        /// <summary>
        /// Unmanaged copies of a file info made for WINTRUST_DATA, freed with the file info (the
        /// structures can hold no field beyond those of the native layout).
        /// </summary>
        private static readonly Dictionary<WINTRUST_FILE_INFO, IntPtr> MarshalledFileInfos = new Dictionary<WINTRUST_FILE_INFO, IntPtr>();

        [StructLayout(LayoutKind.Sequential)]
        public sealed class WINTRUST_FILE_INFO : IDisposable
        {
            /// <summary>
            /// Marshal.SizeOf on the class gives its native size, which the native side reads as
            /// the structure's size.
            /// </summary>
            private uint structSize = (uint)Marshal.SizeOf(typeof(WINTRUST_FILE_INFO));
            private IntPtr filePath;
            private IntPtr file = IntPtr.Zero;
            private IntPtr knownSubject = IntPtr.Zero;

            public WINTRUST_FILE_INFO(string filePath, Guid subject)
            {
                this.filePath = Marshal.StringToCoTaskMemUni(filePath);
                // An empty GUID leaves knownSubject zero, so no block is allocated or freed.
                if (subject != Guid.Empty)
                {
                    knownSubject = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Guid)));
                    Marshal.StructureToPtr(subject, knownSubject, false);
                }
            }

            public void Dispose()
            {
                lock (MarshalledFileInfos)
                {
                    // A copy exists only if a WINTRUST_DATA was built from this file info; it is
                    // freed under the lock that guards its registration.
                    if (MarshalledFileInfos.TryGetValue(this, out var copy))
                    {
                        Marshal.FreeCoTaskMem(copy);
                        MarshalledFileInfos.Remove(this);
                    }
                }

                // Zeroing after freeing lets a second Dispose run without freeing twice, since
                // FreeCoTaskMem ignores a zero pointer.
                Marshal.FreeCoTaskMem(filePath);
                filePath = IntPtr.Zero;
                if (knownSubject != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(knownSubject);
                    knownSubject = IntPtr.Zero;
                }
            }
        }

        [StructLayout(LayoutKind.Sequential)]
        public sealed class WINTRUST_DATA
        {
            private uint structSize = (uint)Marshal.SizeOf(typeof(WINTRUST_DATA));
            private IntPtr policyCallbackData = IntPtr.Zero;
            private IntPtr sipClientData = IntPtr.Zero;
            private uint uiChoice = WtdUiNone;
            private uint revocationChecks = WtdRevokeNone;
            private uint unionChoice = WtdChoiceFile;
            private IntPtr fileInfo;
            private uint stateAction = WtdStateActionIgnore;
            private IntPtr stateData = IntPtr.Zero;
            private IntPtr urlReference = IntPtr.Zero;
            private uint provFlags = WtdRevocationCheckNone;
            private uint uiContext = 0;

            public WINTRUST_DATA(WINTRUST_FILE_INFO fileInfo)
            {
                // StructureToPtr copies the field values, so the copy holds the same path and
                // subject pointers as the managed file info, not new strings; it is valid only
                // until that file info is disposed.
                this.fileInfo = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(WINTRUST_FILE_INFO)));
                Marshal.StructureToPtr(fileInfo, this.fileInfo, false);
                lock (MarshalledFileInfos)
                {
                    MarshalledFileInfos[fileInfo] = this.fileInfo;
                }
            }
        }
    }

    /// <summary>
    /// Tells UnmanagedPointer which Marshal free call matches the block's allocation.
    /// </summary>
    internal enum AllocMethod
    {
        HGlobal,
        CoTaskMem
    }

    /// <summary>
    /// Unmanaged memory freed, as it was allocated, when disposed.
    /// </summary>
    internal sealed class UnmanagedPointer : IDisposable
    {
        private readonly AllocMethod allocMethod;
        private IntPtr pointer;

        public UnmanagedPointer(IntPtr pointer, AllocMethod allocMethod)
        {
            this.pointer = pointer;
            this.allocMethod = allocMethod;
        }

        public static explicit operator IntPtr(UnmanagedPointer unmanagedPointer) => unmanagedPointer.pointer;

        /// <summary>
        /// Frees with the function matching allocMethod and then zeroes the pointer, so repeated
        /// calls and a zero pointer do nothing, and the IntPtr conversion then yields zero.
        /// </summary>
        public void Dispose()
        {
            if (pointer == IntPtr.Zero)
            {
                return;
            }

            if (allocMethod == AllocMethod.HGlobal)
            {
                Marshal.FreeHGlobal(pointer);
            }
            else
            {
                Marshal.FreeCoTaskMem(pointer);
            }

            pointer = IntPtr.Zero;
        }
    }
}
