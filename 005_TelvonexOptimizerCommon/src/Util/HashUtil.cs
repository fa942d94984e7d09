using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Telvonex.OptimizerCommon.Util
{
    public class HashUtil
    {
        /// <summary>
        /// Utilizes SHA1 to calculate hash value.  The first 16 bytes are converted into a Guid.
        /// </summary>
        public static Guid GetGuid(string stringToHash)
        {
            return new Guid(GetHash(stringToHash).Take(16).ToArray());
        }

        /// <summary>
        /// Utilizes SHA1 to calculate hash value.
        /// </summary>
        public static string GetHashedId(string stringToHash)
        {
            return BitConverter.ToString(GetHash(stringToHash)).Replace("-", string.Empty);
        }

        /// <summary>
        /// Utilizes SHA1 to calculate hash value.  The first 4 bytes are converted into an int.
        /// </summary>
        public static int GetHashedInt(string stringToHash, bool onlyPositiveNumbers = false)
        {
            int hashInt = BitConverter.ToInt32(GetHash(stringToHash), 0);

            if (onlyPositiveNumbers && hashInt < 0)
            {
                hashInt = -hashInt;
            }

            return hashInt;
        }

        private static byte[] GetHash(string stringToHash)
        {
            using (var sha1 = new SHA1CryptoServiceProvider())
            {
                byte[] bytes = Encoding.UTF8.GetBytes(stringToHash);
                return sha1.ComputeHash(bytes);
            }
        }
    }
}
