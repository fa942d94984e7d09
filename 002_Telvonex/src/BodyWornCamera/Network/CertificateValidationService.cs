/*
 * Keeps per-host certificate exceptions and supplies a TLS server certificate callback that
 * applies them. Callers register a policy for a host with AddHostValidationPolicy and hand
 * Callback to the networking layer. On each handshake the callback records the presented
 * certificate under the request's host. It accepts the certificate when the platform reported no
 * policy errors, when the host's pinned public key matches, or when the host is allowed outright.
 * GetCurrentServerCertificateInfo later returns the last certificate recorded for a host, for
 * example to show it to a user. The single shared instance keeps its state in concurrent
 * dictionaries, so handshakes and registrations can run on different threads.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using Telvonex.LoggerRegistryConfig;

namespace Telvonex.BodyWornCamera.Network
{
    /// <summary>
    /// The values are powers of two, but AddHostValidationPolicy compares them with ==, so a host
    /// gets exactly one mode. Any value other than strict or AllowPublicKey is handled as
    /// AllowHost.
    /// </summary>
    public enum CertificateValidationMode
    {
        AllowHost = 1,
        StrictCertificateValidationPolicy = 2,
        AllowPublicKey = 4
    }

    internal class CertificateValidationService
    {
        private const string OrganizationIdentifier = "Telvonex Communications AB";
        /// <summary>
        /// Last certificate seen for each host, written by the callback whether or not the
        /// certificate was accepted.
        /// </summary>
        private ConcurrentDictionary<string, CertificateInfo> presentedServerCertificates = new ConcurrentDictionary<string, CertificateInfo>();
        /// <summary>
        /// Pinned public key per host; an empty string means the host has no pin.
        /// </summary>
        private ConcurrentDictionary<string, string> publicKeyExceptions = new ConcurrentDictionary<string, string>();
        /// <summary>
        /// Hosts whose certificate is accepted despite policy errors.
        /// </summary>
        private ConcurrentDictionary<string, bool> hostExceptions = new ConcurrentDictionary<string, bool>();

        /// <summary>
        /// Private, so the only instance is the one LocalInstance creates.
        /// </summary>
        private CertificateValidationService()
        {
        }

        /// <summary>
        /// Lazy builds the instance on the first read of Instance, and in its default mode only one
        /// thread runs the factory.
        /// </summary>
        private static readonly Lazy<CertificateValidationService> LocalInstance = new Lazy<CertificateValidationService>(() => new CertificateValidationService());

        /// <summary>
        /// Static and overwritten on every callback, so it holds the errors of the most recent
        /// handshake with any host, not of a particular one.
        /// </summary>
        public static SslPolicyErrors SslPolicyErrors { get; private set; }

        public static CertificateValidationService Instance => LocalInstance.Value;

        /// <summary>
        /// Delegate to hand to the networking layer, for example as a request's server certificate
        /// validation callback.
        /// </summary>
        public RemoteCertificateValidationCallback Callback => ValidateServerCertificate;

        /// <summary>
        /// Throws InvalidOperationException until a handshake with this host has passed through the
        /// callback. A null host makes the dictionary throw instead.
        /// </summary>
        public CertificateInfo GetCurrentServerCertificateInfo(string host)
        {
            if (!presentedServerCertificates.TryGetValue(host, out CertificateInfo serverCertificateInfo))
            {
                throw new InvalidOperationException("No public key found for host");
            }

            return serverCertificateInfo;
        }

        /// <summary>
        /// Each mode writes both dictionaries, so a later call fully replaces the earlier policy.
        /// AllowPublicKey with a null or empty key leaves the host with no pin and no exception, so
        /// it then behaves as strict.
        /// </summary>
        public void AddHostValidationPolicy(string host, CertificateValidationMode securityMode, string allowedPublicKey = null)
        {
            if (securityMode == CertificateValidationMode.StrictCertificateValidationPolicy)
            {
                hostExceptions[host] = false;
                publicKeyExceptions[host] = string.Empty;
            }
            else if (securityMode == CertificateValidationMode.AllowPublicKey)
            {
                hostExceptions[host] = false;
                publicKeyExceptions[host] = allowedPublicKey;
            }
            else
            {
                publicKeyExceptions[host] = string.Empty;
                hostExceptions[host] = true;
            }
        }

        /// <summary>
        /// Returns true when the platform found no errors or when an exception covers the host.
        /// Only HttpWebRequest senders are checked against the exceptions; any other sender is
        /// judged on sslPolicyErrors alone.
        /// </summary>
        private bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            SslPolicyErrors = sslPolicyErrors;

            bool validationAllowed = false;
            // The host comes from the request's address, which is also the key that
            // AddHostValidationPolicy and GetCurrentServerCertificateInfo use.
            if (sender is HttpWebRequest httpWebRequest)
            {
                string host = httpWebRequest.Address.Host;

                X509Certificate2 x509Cert2 = (X509Certificate2)certificate;
                CertificateInfo serverCertificateInfo = new CertificateInfo(x509Cert2.Subject, x509Cert2.GetPublicKeyString());
                // Stored before the decision, so a rejected certificate can still be fetched and
                // shown.
                presentedServerCertificates.AddOrUpdate(host, serverCertificateInfo, (k, v) => serverCertificateInfo);

                // A non-empty pin takes precedence and the host exception is then not consulted,
                // so a key mismatch leaves validationAllowed false.
                if (publicKeyExceptions.TryGetValue(host, out string publicKeyString) && !string.IsNullOrEmpty(publicKeyString))
                {
                    // Exact ordinal match against GetPublicKeyString's hex text, so the stored key
                    // must be in the same form and case.
                    if (serverCertificateInfo.PublicKeyString == publicKeyString)
                    {
                        validationAllowed = true;
                    }
                }
                else if (hostExceptions.TryGetValue(host, out bool exception) && exception)
                {
                    validationAllowed = true;
                }

                // Chain details are logged only for chain errors that no exception covers.
                if (sslPolicyErrors.HasFlag(SslPolicyErrors.RemoteCertificateChainErrors) && !validationAllowed)
                {
                    LogX509Chain(chain);
                }
            }

            // Exceptions only override errors. A pinned host whose certificate has no policy
            // errors is accepted even when its key differs from the pin.
            return sslPolicyErrors == SslPolicyErrors.None || validationAllowed;
        }

        private bool IsTelvonexRootCertificate(X509Chain chain)
        {
            string orgId = chain.ChainElements.Cast<X509ChainElement>().ToList().Last().Certificate
                .Issuer.Split(',').FirstOrDefault(s => s.Contains("O="))?.Replace("O=", string.Empty).Trim();
            if (orgId != OrganizationIdentifier)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Writes each chain element's issuer, expiry, verification result, status count,
        /// information and extension count to the info log, followed by its status entries.
        /// </summary>
        private void LogX509Chain(X509Chain chain)
        {
            Log.Info("Chain Element Information");
            Log.Info("Number of chain elements: {0}", chain.ChainElements.Count);
            Log.Info("Chain elements synchronized? {0}", chain.ChainElements.IsSynchronized);

            X509ChainElementEnumerator enumerator = chain.ChainElements.GetEnumerator();
            while (enumerator.MoveNext())
            {
                X509ChainElement element = enumerator.Current;
                Log.Info("Element issuer name: {0}", element.Certificate.Issuer);
                Log.Info("Element certificate valid until: {0}", element.Certificate.NotAfter);
                // Verify runs its own validation of the element's certificate, so logging a long
                // chain can take noticeable time.
                Log.Info("Element certificate is valid: {0}", element.Certificate.Verify());
                Log.Info("Element error status length: {0}", element.ChainElementStatus.Length);
                Log.Info("Element information: {0}", element.Information);
                Log.Info("Number of element extensions: {0}", element.Certificate.Extensions.Count);
                // Element statuses are listed only when the chain as a whole reports at least one
                // status.
                if (chain.ChainStatus.Length >= 1)
                {
                    for (int index = 0; index < element.ChainElementStatus.Length; index++)
                    {
                        Log.Info("{0} - {1}", element.ChainElementStatus[index].Status.ToString(), element.ChainElementStatus[index].StatusInformation);
                    }
                }
            }
        }
    }
}
