using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;

namespace Telvonex.OptimizerCommon.Util.Private
{
    /// <summary>
    /// Used to verify digital signatures
    /// </summary>
    internal class NativeMethods
    {
        /// <summary>
        /// The WinVerifyTrust function performs a Windows Trust Verification action on an object by choosing the appropriate verification provider for the given policy.
        ///
        /// The WinVerifyTrust function performs one or more verification operations on the specified object. Each element of the WINTRUST_DATA structure pointed to by pWVTData points to a GUID specifying a separate verification provider. The providers are called in the order corresponding to the elements in the action structures WINTRUST_ACTION_GENERIC_VERIFY_V2 and DRIVER_ACTION_VERIFY. The provider whose GUID is pointed to by the input parameter pgActionID is called last.
        /// For Windows NT 4.0 and Windows 95 systems, an error value of CRYPT_E_FILE_ERROR is returned if either the WINTRUST_FILE_INFO structure can not be opened or if there is an IO error while performing the data verification.
        ///
        /// Requirements
        ///
        /// Minimum supported client---Windows 2000
        /// Minimum supported server---Windows 2000 Server
        ///
        /// Header---Wintrust.h
        /// Library---Link to Wintrust.lib
        /// DLL Wintrust.dll
        ///
        /// See also
        ///
        /// WINTRUST_DATA | WINTRUST_DATA_UNION | WINTRUST_DATA_FILE_STRUCT | WINTRUST_FILE_INF | WINTRUST_CATALOG_INFO | WINTRUST_DATA_CONTNET_STRUCT | WINTRUST_BLOB_INFO | WINTRUST_SGNR_INFO | WINTRUST_CERT_INFO
        /// </summary>
        /// <param name="hWnd">Reserved for future use. Must be set to 0/null.</param>
        /// <param name="pgActionID">A pointer to a GUID structure that identifies the action to be performed.</param>
        /// <param name="pWinTrustData">Specifies a pointer to a WINTRUST_DATA structure whose members further define the requirements for the trust verification action.</param>
        [DllImport("Wintrust.dll", PreserveSig = true, SetLastError = false)]
        public static extern uint WinVerifyTrust(
            IntPtr hWnd,
            IntPtr pgActionID,
            IntPtr pWinTrustData);

        /// <summary>
        /// An AXCTX structure contains information used to create an activation context by using the CreateActCtx function.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct ACTCTX
        {
            /// <summary>
            /// The length of this structure. The calling process should set this member to be the size of the structure as determined by the sizeof operator.
            /// </summary>
            public int Size;

            /// <summary>
            /// One or more ACTCTX_FLAG_* values that indicate which optional members of the ACTCTX structure are specified by the calling process.
            /// </summary>
            public uint Flags;

            /// <summary>
            /// The full path of the XML file that contains the manifest to be used to create the activation context. Manifests are embedded as resources within the PE file. The resource identifier (ID) of the manifest can be specified by appending "ResourceID" to the value of the lpSource member of the ACTCTX structure passed to the CreateActCtx function.
            /// </summary>
            [MarshalAs(UnmanagedType.LPWStr)]
            public string Source;

            /// <summary>
            /// The processor architecture to be assumed by the assembly or assemblies referenced by the activation context. You can use the GetSystemInfo function to determine the value to use for this parameter.
            /// </summary>
            public ushort ProcessorArchitecture;

            /// <summary>
            /// The language to be used when selecting language-specific resources contained in the assembly.
            /// </summary>
            public ushort LangId;

            /// <summary>
            /// An alternate path for probing for the assembly manifests for assemblies that make up the activation context.
            /// </summary>
            [MarshalAs(UnmanagedType.LPWStr)]
            public string AssemblyDirectory;

            /// <summary>
            /// If the manifest (specified by the LpSource member of the ACTCTX structure) does not bind to specific resources, use this member to specify a resource identifier (ID) to reference a resource in the manifest file.
            /// </summary>
            public ushort ResourceName;

            /// <summary>
            /// This member is currently not used.
            /// </summary>
            [MarshalAs(UnmanagedType.LPWStr)]
            public String ApplicationName;
        }

        /// <summary>
        /// The CreateActCtx function creates an activation context.
        /// </summary>
        /// <param name="actctx">An ACTCTX structure that contains information to be used to create one or more manifest-based activation contexts.</param>
        /// <returns>The CreateActCtx function returns a handle to the activation context, or INVALID_HANDLE_VALUE if it fails. The calling thread can set this handle to be the active activation context by using the ActivateActCtx function.C#</returns>
        [DllImport("Kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern IntPtr CreateActCtx(ref ACTCTX actctx);

        /// <summary>
        /// The ActivateActCtx function activates the specified activation context, associating its activated state with the current thread.
        /// </summary>
        /// <param name="hActCtx">A handle to the activation context to be activated. This handle is returned by the CreateActCtx function. </param>
        /// <param name="lpCookie">A pointer to a cookie that can be used to restore the previous context. The context deactivation function restores the actual previous context only when the user cookie refers to the current activation. If lpCookie is NULL, no cookie value can be returned and restoration of the previous context is not supported. To deactivate a context, the process must call the DeactivateActCtx function with a DwFlags parameter of 0. </param>
        /// <returns>If the function succeeds, the function returns TRUE. Otherwise, the function returns FALSE. To get the extended error information, call GetLastError.</returns>
        [DllImport("Kernel32.dll", SetLastError = true)]
        public static extern bool ActivateActCtx(IntPtr hActCtx, out IntPtr lpCookie);

        /// <summary>
        /// The DeactivateActCtx function deactivates an activation context activated by a call to the ActivateActCtx function.
        /// </summary>
        /// <param name="dwFlags">Zero or more of the DEACTIVATE_ACTCTX_FLAG_Xxx flags. Reserved for future use. </param>
        /// <param name="lpCookie">The cookie to be restored, obtained from a previous call to the ActivateActCtx function. An activation context must be deactivated in the same order that it was activated. </param>
        /// <returns>If the function succeeds, the function returns TRUE. Otherwise, the function returns FALSE. To get the extended error information, call GetLastError.</returns>
        [DllImport("Kernel32.dll", SetLastError = true)]
        public static extern bool DeactivateActCtx(uint dwFlags, IntPtr lpCookie);

        /// <summary>
        /// The ReleaseActCtx function decrements the reference count of an activation context.
        /// </summary>
        /// <param name="hActCtx">A handle to the activation context for which to release the reference count. This handle is returned by the CreateActCtx function. </param>
        /// <returns>If the function succeeds, the function returns TRUE. Otherwise, the function returns FALSE. To get the extended error information, call GetLastError.</returns>
        [DllImport("Kernel32.dll", SetLastError = true)]
        public static extern bool ReleaseActCtx(IntPtr hActCtx);
    }
}
