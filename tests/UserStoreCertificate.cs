using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Xunit;

namespace Telvonex.Tests
{
    /// <summary>
    /// A new self-signed certificate for a name (127.0.0.1) in the user's (or machine's) store with its
    /// private key, added with certmgr as an administrator adds one.
    /// </summary>
    internal static class UserStoreCertificate
    {
        public static X509Certificate2 Create(string name = "127.0.0.1", StoreLocation location = StoreLocation.CurrentUser)
        {
            // Mono's store loses the private key of some keys (it hands them to its TLS library, which
            // refuses their encoding): such a key is removed and another made.
            for (var attempt = 0; ; attempt++)
            {
                var folder = ProgramRunner.TempFolder();
                var pfx = System.IO.Path.Combine(folder, "cert.pfx");
                Openssl(folder, $"req -x509 -newkey rsa:2048 -nodes -keyout key.pem -out cert.pem -days 1 -subj \"/CN={name}\"");
                Openssl(folder, $"pkcs12 -export -inkey key.pem -in cert.pem -out cert.pfx -name \"{name}\" -passout pass:test -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1");
                Assert.Equal(0, Start("certmgr", folder, $"-add -c {(location == StoreLocation.LocalMachine ? "-m " : "")}-p test My \"{pfx}\""));
                var certificate = new X509Certificate2(pfx, "test");
                using (var store = new X509Store(StoreName.My, location))
                {
                    store.Open(OpenFlags.ReadWrite);
                    if (store.Certificates.Find(X509FindType.FindByThumbprint, certificate.Thumbprint, false).OfType<X509Certificate2>().Any(c => c.HasPrivateKey))
                    {
                        return certificate;
                    }

                    store.Remove(certificate);
                }

                Assert.True(attempt < 10, "no certificate kept its private key in the store");
            }
        }

        private static void Openssl(string folder, string arguments) => Assert.Equal(0, Start("openssl", folder, arguments));

        private static int Start(string program, string folder, string arguments)
        {
            var info = new System.Diagnostics.ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = folder };
            using (var process = System.Diagnostics.Process.Start(info))
            {
                var error = process.StandardError.ReadToEndAsync();
                process.StandardOutput.ReadToEnd();
                error.Wait();
                process.WaitForExit();
                return process.ExitCode;
            }
        }
    }
}
