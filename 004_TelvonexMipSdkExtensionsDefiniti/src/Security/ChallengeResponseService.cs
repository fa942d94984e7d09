/*
 * Runs a challenge-response exchange: a random nonce is issued, the other side answers with its
 * SHA-256 hash, and the issuer recomputes and compares. Nonce and proof travel encrypted by
 * StringEncryptor under DPAPI's current-user scope, so only a process running as that Windows user
 * can read them.
 */
using System.Security;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Text;

namespace Telvonex.MipSdkExtensions.Definitions.Security
{
    public class ChallengeResponseService : IChallengeResponseService
    {
        /// <summary>
        /// 32 random bytes encode to a 44-character Base64 nonce.
        /// </summary>
        private const int RandomNumberCount = 32;

        private readonly StringEncryptor stringEncryptor = new StringEncryptor();

        public SecurityChallenge CreateChallenge()
        {
            string nonce = CreateRandomString();

            return new SecurityChallenge(stringEncryptor.Encrypt(nonce));
        }

        public SecurityResponse CreateResponse(SecurityChallenge challenge)
        {
            string nonce = stringEncryptor.Decrypt(challenge.Nonce);
            string proof = PerformChallengeOperation(nonce);

            return new SecurityResponse(stringEncryptor.Encrypt(proof));
        }

        /// <summary>
        /// Compares decrypted values, not ciphertexts, because DPAPI encrypts the same text to
        /// different bytes on each call. A mismatch throws AuthenticationException; bad Base64 or
        /// undecryptable input fails inside Decrypt first.
        /// </summary>
        public void VerifyResponse(SecurityChallenge challenge, SecurityResponse response)
        {
            string decryptedNonce = stringEncryptor.Decrypt(challenge.Nonce);
            string expectedProof = PerformChallengeOperation(decryptedNonce);

            string serverProof = stringEncryptor.Decrypt(response.Proof);
            if (serverProof != expectedProof)
            {
                throw new AuthenticationException("Server failed to provide correct proof of authenticity");
            }
        }

        private string CreateRandomString()
        {
            byte[] randomNumber = new byte[RandomNumberCount];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(randomNumber);
            }

            return System.Convert.ToBase64String(randomNumber);
        }

        /// <summary>
        /// For example, the 44-character nonce hashes to a 32-byte digest, which is again 44 Base64
        /// characters.
        /// </summary>
        private string PerformChallengeOperation(string input)
        {
            using (SHA256CryptoServiceProvider sha256 = new SHA256CryptoServiceProvider())
            {
                byte[] hashInput = Encoding.UTF8.GetBytes(input);
                return System.Convert.ToBase64String(sha256.ComputeHash(hashInput));
            }
        }
    }
}
