/*
 * Checks executables before use: IsValid requires the signing certificate's organization line to
 * match one expected value and then requires Windows trust verification of the signature, while
 * IsOptimizerSetup checks the product name in the version resource. Both report the reason for a
 * false result through the error out parameter.
 */
using Telvonex.OptimizerCommon.Util.Private;
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using static Telvonex.OptimizerCommon.Util.Private.WinTrust;

namespace Telvonex.OptimizerCommon.Util {
	using ComponentModel = System.ComponentModel;

    [ComponentModel.Localizable(false)]
    public class TelvonexFileValidationService : IFileValidationService {

        public bool IsValid(string file, out string error) {
            // The subject check runs first; if it fails its error text is kept, and only a trust
            // failure replaces it.
            if (this.IsTelvonexCertificate(file, out error)) {

                if (this.IsTrustedSigning(file))
                {
                    return true;
                } else
                {
                    error = "Could not verify trust of file signature";
                }
            }
            return false;
        }

        public bool IsOptimizerSetup(string file, out string error) {
            // Throws FileNotFoundException when the file does not exist.
            var fileVersion = FileVersionInfo.GetVersionInfo(file);
            if(fileVersion.ProductName != null && fileVersion.ProductName.StartsWith(Definitions.TelvonexProductName)) {
                error = string.Empty;
                return true;
            }
            error = "Optimizer installer Product Name Not Valid";
            return false;
        }


        /// <summary>
        /// Action identifier passed to WinVerifyTrust.
        /// </summary>
        readonly Guid wintrustActionGenericVerify2 = new Guid("{00AAC56B-CD44-11d0-8CC2-00C04FC295EE}");

        private bool IsTrustedSigning(string file)
        {
            UInt32 trustResult = 0;
           
                // The GUID and WINTRUST_DATA are marshalled into HGlobal memory owned by the using
                // blocks, which release it after the native call.
                using (var wFInfo = new WinTrust.WINTRUST_FILE_INFO(file, Guid.Empty))
                using (var gPtr = new UnmanagedPointer(Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Guid))), AllocMethod.HGlobal))
                using (var wdPtr = new UnmanagedPointer(Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WinTrust.WINTRUST_DATA))), AllocMethod.HGlobal))
                {
                    var wdata = new WinTrust.WINTRUST_DATA(wFInfo);

                    IntPtr pGuid = (IntPtr)gPtr;
                    IntPtr pData = (IntPtr)wdPtr;

                    Marshal.StructureToPtr(wintrustActionGenericVerify2, pGuid, true);
                    Marshal.StructureToPtr(wdata, pData, true);

                    // IntPtr.Zero is passed as the window handle; WinVerifyTrust returns 0 only
                    // when the signature is trusted.
                    trustResult = NativeMethods.WinVerifyTrust(IntPtr.Zero, pGuid, pData);
                }
            return trustResult == 0;
        }

        /// <summary>
        /// Multiline makes ^ and $ match each line of the decoded subject, and \r? tolerates CRLF
        /// endings, so exactly one whole organization line must match.
        /// </summary>
        readonly Regex telvonexCertSubjectRegex = new Regex("^O=Telvonex Communications AB\r?$", RegexOptions.Multiline);
        private bool IsTelvonexCertificate(string file, out string error) {
            X509Certificate cert = null;
            try {
                // Only reads the signer certificate without checking trust; an unsigned or
                // unreadable file throws CryptographicException, which becomes the error message.
                cert = X509Certificate.CreateFromSignedFile(file);
                if(telvonexCertSubjectRegex.IsMatch(new X509Certificate2(cert).SubjectName.Decode(X500DistinguishedNameFlags.UseNewLines))) {
                    error = string.Empty;
                    return true;
                }
                error = "Certificate subject does not match: " + cert.Subject;
            } catch(System.Security.Cryptography.CryptographicException e) {
                error = "Failed to read file certificate: " + e.Message;
            }
            return false;
        }
    }
}
