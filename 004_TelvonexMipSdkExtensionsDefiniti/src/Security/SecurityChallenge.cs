/*
 * Serializable carrier for an encrypted nonce; the constructor rejects null, so Nonce is never
 * null.
 */
using System;

namespace Telvonex.MipSdkExtensions.Definitions.Security
{
    [Serializable]
    public class SecurityChallenge
    {
        public SecurityChallenge(string nonce)
        {
            Nonce = nonce ?? throw new ArgumentNullException(nameof(nonce));
        }

        public string Nonce { get; }
    }
}
