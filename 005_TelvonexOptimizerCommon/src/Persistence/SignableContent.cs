/*
 * Base for data-contract content that can be stamped with a signature over its own hash. Sign
 * records the current user and the UTC time, combines them with the subclass's GetContentHash, and
 * stores the protected hash text. ValidateIntegrity recomputes the same combination and compares
 * it with the unprotected signature, throwing ContentIntegrityCheckException when the signature is
 * absent or differs.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Telvonex.OptimizerCommon.Util;

namespace Telvonex.OptimizerCommon.Persistence
{
    [Serializable]
    [DataContract]
    public abstract class SignableContent
    {
        [DataMember]
        public byte[] Signature { get; private set; }
        [DataMember]
        public string SignedBy { get; private set; }
        [DataMember]
        public DateTime SigningTimestampUtc { get; private set; }

        [IgnoreDataMember]
        public bool HasSignature
        {
            get { return Signature != null && Signature.Length > 0; }
        }

        /// <summary>
        /// Must return the same value for unchanged content, or ValidateIntegrity rejects content
        /// signed earlier.
        /// </summary>
        protected abstract int GetContentHash();

        public void Sign()
        {
            // Signer and time are set before hashing because both are part of the signed hash.
            SignedBy = Environment.UserName;
            SigningTimestampUtc = DateTime.UtcNow;
            var hashCode = CreateHashCode().ToString();

            var protector = new StringProtector(true);
            Signature = protector.Protect(hashCode);
        }

        public void ValidateIntegrity()
        {
            if (!HasSignature)
            {
                throw new ContentIntegrityCheckException("Signature missing");
            }

            var protector = new StringProtector(true);
            if (protector.Unprotect(Signature) != CreateHashCode().ToString())
            {
                throw new ContentIntegrityCheckException("Signature doesn't match content");
            }
        }

        /// <summary>
        /// Folds the content hash, signer and timestamp in a fixed order with the multiplier
        /// -1521134295, so a change to any of them changes the result.
        /// </summary>
        private int CreateHashCode()
        {
            return ((GetContentHash() * -1521134295) +
                   EqualityComparer<string>.Default.GetHashCode(SignedBy)) * -1521134295 +
                   EqualityComparer<DateTime>.Default.GetHashCode(SigningTimestampUtc);
        }
    }
}
