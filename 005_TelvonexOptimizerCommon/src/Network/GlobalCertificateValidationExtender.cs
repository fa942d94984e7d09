/*
 * Installs a lambda as the process-wide ServicePointManager certificate callback on construction,
 * and Dispose puts the earlier callback back. Requests whose host, port and path prefix match the
 * target address pass only when the server's public key equals the pinned certificate's key or the
 * pinned key string. Other requests go to the earlier callback, or, if there was none, pass only
 * with no SSL policy errors.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

using Telvonex.LoggerRegistryConfig;

namespace Telvonex.OptimizerCommon.Network
{
    /// <summary>
    /// Extends the global HTTP address certificate validation with a check for the intended HTTP destination.
    /// </summary>
    public class GlobalCertificateValidationExtender : IDisposable
    {
        private readonly Uri targetBaseAddress;
        private readonly X509Certificate2 pinnedCertificate;
        private readonly string pinnedPublicKey;
        /// <summary>
        /// Callback found at construction, possibly null; Dispose writes it back so the lambda
        /// stops receiving requests.
        /// </summary>
        private readonly RemoteCertificateValidationCallback originalValidationCallback;
        private bool disposedValue;

        /// <summary>
        /// Constructor.
        /// </summary>
        public GlobalCertificateValidationExtender(Uri targetBaseAddress, X509Certificate2 pinnedCertificate)
        {
            this.targetBaseAddress = targetBaseAddress;
            this.pinnedCertificate = pinnedCertificate;
            // The lambda reads the pin fields each time it runs, so whichever pin a constructor
            // sets decides how matching requests are checked.
            originalValidationCallback = Initialize();
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public GlobalCertificateValidationExtender(Uri targetBaseAddress, string pinnedPublicKey)
        {
            this.targetBaseAddress = targetBaseAddress;
            this.pinnedPublicKey = pinnedPublicKey;
            originalValidationCallback = Initialize();
        }

        /// <inheritdoc cref="IDisposable.Dispose"/>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose method.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // The flag above makes any later Dispose call do nothing.
                    ServicePointManager.ServerCertificateValidationCallback = originalValidationCallback;
                }

                disposedValue = true;
            }
        }

        private static bool IsAddressMatchIgnoreScheme(Uri address, Uri baseAddress)
        {
            if (address == null
                || baseAddress == null)
            {
                return false;
            }

            return address.Host.Equals(baseAddress.Host, StringComparison.OrdinalIgnoreCase)
                && address.Port == baseAddress.Port
                && address.PathAndQuery.StartsWith(baseAddress.PathAndQuery, StringComparison.OrdinalIgnoreCase);
        }

        private RemoteCertificateValidationCallback Initialize()
        {
            var previousCallback = ServicePointManager.ServerCertificateValidationCallback;
            // Only the callback present at construction is chained, not one assigned later.
            var isValidationCallbackOverridden = previousCallback is not null;

            ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) =>
            {
                try
                {
                    // Senders other than HttpWebRequest give a null URI, which never matches.
                    if (IsAddressMatchIgnoreScheme((sender as HttpWebRequest)?.RequestUri, targetBaseAddress))
                    {
                        if (pinnedCertificate is not null)
                        {
                            var pinnedCertificateKeyData = pinnedCertificate.GetPublicKey();
                            var certificateKeyData = certificate.GetPublicKey();

                            // Only the raw key bytes decide here; chain and sslPolicyErrors are
                            // not consulted.
                            var keyDataMatch = pinnedCertificateKeyData.SequenceEqual(certificateKeyData);
                            return keyDataMatch;
                        }
                        else if (pinnedPublicKey is not null)
                        {
                            var certificatePublicKeyString = certificate.GetPublicKeyString();
                            // Case-sensitive match against the GetPublicKeyString hex text, so the
                            // pinned string must use the same format.
                            var publicKeyDataMatch = certificatePublicKeyString == pinnedPublicKey;
                            return publicKeyDataMatch;
                        }
                    }
                    else
                    {
                        if (isValidationCallbackOverridden)
                        {
                            return previousCallback.Invoke(sender, certificate, chain, sslPolicyErrors);
                        }
                    }

                    // Reached when neither pin is set for a matching address, or no earlier
                    // callback exists.
                    return sslPolicyErrors == SslPolicyErrors.None;
                }
                catch (Exception ex)
                {
                    // Any exception, such as a null certificate, rejects the connection.
                    Log.Error("Certificate validation failed", ex);
                    return false;
                }
            };

            return previousCallback;
        }
    }
}
