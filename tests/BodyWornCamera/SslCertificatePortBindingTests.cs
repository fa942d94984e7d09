/*
 * Creates a certificate and binds it to a fixed port with SslCertificatePortBindingService. It
 * then makes one HTTPS request to an HttpListener on that port and checks that the certificate
 * presented in the handshake has the bound thumbprint. CurrentCertificateHash is empty when
 * nothing is bound. Clear reports whether it removed a binding. The finally block clears the port
 * and removes the certificate from the current user's personal store.
 */
using System;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using Telvonex.BodyWornCamera.Util;
using Xunit;

namespace Telvonex.Tests.BodyWornCamera
{
    public class SslCertificatePortBindingTests
    {
        [Fact]
        public void BoundCertificateIsTheOneTheHttpsListenerPresents()
        {
            // The same port is bound and listened on; it must not be in use by another program.
            const int port = 55871;
            var certificate = UserStoreCertificate.Create();

            var binding = new SslCertificatePortBindingService(port);
            try
            {
                // Clears any binding left from an earlier run, so the empty-hash check holds.
                binding.Clear();
                Assert.Equal(string.Empty, binding.CurrentCertificateHash);
                binding.Bind(certificate.Thumbprint);
                Assert.Equal(certificate.Thumbprint, binding.CurrentCertificateHash);

                string presented = null;
                var listener = new HttpListener();
                listener.Prefixes.Add($"https://127.0.0.1:{port}/");
                listener.Start();
                try
                {
                    // Started before the request is sent, so the listener is already waiting when
                    // it arrives.
                    var context = listener.GetContextAsync();
                    var request = (HttpWebRequest)WebRequest.Create($"https://127.0.0.1:{port}/");
                    // Records the thumbprint of the certificate the server presents. Returning
                    // true accepts it whatever the chain errors, so the handshake completes with a
                    // certificate made just for this test.
                    request.ServerCertificateValidationCallback = (sender, cert, chain, errors) =>
                    {
                        presented = new X509Certificate2(cert.GetRawCertData()).Thumbprint;
                        return true;
                    };
                    var pending = request.GetResponseAsync();
                    // Waits at most 10 seconds; Result on the next line still blocks if no request
                    // has come by then.
                    context.Wait(TimeSpan.FromSeconds(10));
                    context.Result.Response.StatusCode = 200;
                    context.Result.Response.Close();
                    // The response can arrive only after the listener has set its status and
                    // closed it.
                    pending.Result.Dispose();
                }
                finally
                {
                    listener.Close();
                }

                Assert.Equal(certificate.Thumbprint, presented);
                // True because a binding was removed; the second Clear finds none and returns
                // false.
                Assert.True(binding.Clear());
                Assert.Equal(string.Empty, binding.CurrentCertificateHash);
                Assert.False(binding.Clear());
            }
            finally
            {
                // Runs even when an assertion fails, so no binding or certificate is left behind.
                binding.Clear();
                using (var store = new X509Store(StoreName.My, StoreLocation.CurrentUser))
                {
                    store.Open(OpenFlags.ReadWrite);
                    store.Remove(certificate);
                }
            }
        }
    }
}
