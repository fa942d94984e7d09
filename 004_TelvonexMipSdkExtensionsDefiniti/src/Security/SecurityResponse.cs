/*
 * Serializable carrier for an encrypted proof; the constructor rejects null, so Proof is never
 * null.
 */
using System;

namespace Telvonex.MipSdkExtensions.Definitions.Security
{
    [Serializable]
    public class SecurityResponse
    {
        public SecurityResponse(string proof)
        {
            Proof = proof ?? throw new ArgumentNullException(nameof(proof));
        }

        public string Proof { get; }
    }
}
