using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Security;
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
            const int port = 55871;
            var certificate = CreateCertificate();

            var binding = new SslCertificatePortBindingService(port);
            try
            {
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
                    var context = listener.GetContextAsync();
                    var request = (HttpWebRequest)WebRequest.Create($"https://127.0.0.1:{port}/");
                    request.ServerCertificateValidationCallback = (sender, cert, chain, errors) =>
                    {
                        presented = new X509Certificate2(cert.GetRawCertData()).Thumbprint;
                        return true;
                    };
                    var pending = request.GetResponseAsync();
                    context.Wait(TimeSpan.FromSeconds(10));
                    context.Result.Response.StatusCode = 200;
                    context.Result.Response.Close();
                    pending.Result.Dispose();
                }
                finally
                {
                    listener.Close();
                }

                Assert.Equal(certificate.Thumbprint, presented);
                Assert.True(binding.Clear());
                Assert.Equal(string.Empty, binding.CurrentCertificateHash);
                Assert.False(binding.Clear());
            }
            finally
            {
                binding.Clear();
                using (var store = new X509Store(StoreName.My, StoreLocation.CurrentUser))
                {
                    store.Open(OpenFlags.ReadWrite);
                    store.Remove(certificate);
                }
            }
        }

        private static X509Certificate2 CreateCertificate()
        {
            var directory = Path.Combine(Path.GetTempPath(), "cert-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(directory);
            try
            {
                var key = Path.Combine(directory, "key.pem");
                var cert = Path.Combine(directory, "cert.pem");
                var pfx = Path.Combine(directory, "cert.pfx");
                Run("openssl", $"req -x509 -newkey rsa:2048 -nodes -keyout \"{key}\" -out \"{cert}\" -days 1 -subj /CN=127.0.0.1");
                Run("openssl", $"pkcs12 -export -inkey \"{key}\" -in \"{cert}\" -out \"{pfx}\" -passout pass:test -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1");
                // Into the user's store with its private key, as an administrator adds a certificate here.
                Run("certmgr", $"-add -c -p test My \"{pfx}\"");
                return new X509Certificate2(pfx, "test");
            }
            finally
            {
                Directory.Delete(directory, true);
            }
        }

        private static void Run(string program, string arguments)
        {
            using (var process = Process.Start(new ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true }))
            {
                process.StandardOutput.ReadToEnd();
                process.StandardError.ReadToEnd();
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
            }
        }
    }
}
