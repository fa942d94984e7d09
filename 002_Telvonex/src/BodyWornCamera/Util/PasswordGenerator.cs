using System.Security.Cryptography;
using System.Text;

namespace Telvonex.BodyWornCamera.Util
{
    /// <summary>
    /// Makes random passwords and tokens of letters and digits from a cryptographic random source.
    /// </summary>
    public class PasswordGenerator
    {
        private const string Characters = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";

        public string Generate(int length)
        {
            var result = new StringBuilder(length);
            var buffer = new byte[4];
            using (var random = RandomNumberGenerator.Create())
            {
                while (result.Length < length)
                {
                    random.GetBytes(buffer);
                    var value = System.BitConverter.ToUInt32(buffer, 0);
                    // Values past the last whole multiple of the alphabet are skipped so every
                    // character is equally likely.
                    if (value < uint.MaxValue - (uint.MaxValue % (uint)Characters.Length))
                    {
                        result.Append(Characters[(int)(value % (uint)Characters.Length)]);
                    }
                }
            }

            return result.ToString();
        }
    }
}
