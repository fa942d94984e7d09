/*
 * Encrypts strings as UTF-16 bytes through ProtectedData, using one fixed entropy array and a
 * scope chosen in the constructor; Unprotect reverses both steps.
 */
using System.Security.Cryptography;
using System.Text;

namespace Telvonex.OptimizerCommon.Util {
    internal class StringProtector {
        /// <summary>
        /// Used to make encrypted strings extra hard to crack.
        /// </summary>
        private static readonly byte[] salt = Encoding.UTF8.GetBytes("ENTROPY_PLACEHOLDER");
        private readonly DataProtectionScope scope;

        public StringProtector(bool userPrivate) {
            scope = userPrivate ? DataProtectionScope.CurrentUser : DataProtectionScope.LocalMachine;
        }

        public byte[] Protect(string unprotectedText) {
            // Null maps to null, not an encrypted array.
            if (unprotectedText == null)
                return null;
            else
                return ProtectedData.Protect(Encoding.Unicode.GetBytes(unprotectedText), salt, scope);
        }
        public string Unprotect(byte[] protectedBytes) {
            // Unprotecting needs the same entropy as Protect; otherwise a CryptographicException
            // is thrown.
            var bytes = ProtectedData.Unprotect(protectedBytes, salt, scope);
            return Encoding.Unicode.GetString(bytes);
        }

    }
}
