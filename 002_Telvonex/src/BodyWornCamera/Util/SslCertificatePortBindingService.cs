using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;

namespace Telvonex.BodyWornCamera.Util
{
    /// <summary>
    /// Binds a certificate of the machine's certificate store (by thumbprint) to an HTTPS port for
    /// the HTTP listeners. On Windows the binding is http.sys's (netsh http ... sslcert
    /// ipport=0.0.0.0:port); under Mono the HttpListener takes a port's certificate and private key
    /// from &lt;port&gt;.cer and &lt;port&gt;.pvk in its httplistener folder, so the binding is kept there.
    /// </summary>
    public class SslCertificatePortBindingService : ISslCertificatePortBindingService
    {
        private const uint PvkMagic = 0xb0b5f11e;
        private const uint KeyExchange = 1;
        private static readonly bool IsMono = Type.GetType("Mono.Runtime") != null;

        private readonly int port;

        public SslCertificatePortBindingService(int port)
        {
            this.port = port;
        }

        /// <summary>
        /// The thumbprint of the certificate bound to the port, empty when there is none.
        /// </summary>
        public string CurrentCertificateHash
        {
            get
            {
                if (!IsMono)
                {
                    var match = Regex.Match(Netsh($"http show sslcert ipport=0.0.0.0:{port}"), @"Certificate Hash\s*:\s*([0-9a-fA-F]+)");
                    return match.Success ? match.Groups[1].Value.ToUpperInvariant() : string.Empty;
                }

                return File.Exists(CertificateFile) ? new X509Certificate2(CertificateFile).Thumbprint : string.Empty;
            }
        }

        private static string ListenerFolder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ".mono", "httplistener");

        private string CertificateFile => Path.Combine(ListenerFolder, $"{port}.cer");

        private string PrivateKeyFile => Path.Combine(ListenerFolder, $"{port}.pvk");

        /// <summary>
        /// Binds the certificate with the thumbprint, replacing the port's binding.
        /// </summary>
        public void Bind(string certificateHash)
        {
            var certificate = FindCertificate(certificateHash)
                ?? throw new ArgumentException($"No certificate with private key and thumbprint {certificateHash} in the machine's or user's store.", nameof(certificateHash));
            if (!IsMono)
            {
                Clear();
                Netsh($"http add sslcert ipport=0.0.0.0:{port} certhash={certificate.Thumbprint} appid={{{Guid.NewGuid()}}}");
                return;
            }

            Directory.CreateDirectory(ListenerFolder);
            File.WriteAllBytes(CertificateFile, certificate.Export(X509ContentType.Cert));
            File.WriteAllBytes(PrivateKeyFile, ToPvk(certificate));
        }

        /// <summary>
        /// Removes the port's binding; tells whether there was one.
        /// </summary>
        public bool Clear()
        {
            if (!IsMono)
            {
                var hadBinding = CurrentCertificateHash.Length > 0;
                Netsh($"http delete sslcert ipport=0.0.0.0:{port}");
                return hadBinding;
            }

            var existed = File.Exists(CertificateFile);
            File.Delete(CertificateFile);
            File.Delete(PrivateKeyFile);
            return existed;
        }

        private static X509Certificate2 FindCertificate(string certificateHash)
        {
            foreach (var location in new[] { StoreLocation.LocalMachine, StoreLocation.CurrentUser })
            {
                using (var store = new X509Store(StoreName.My, location))
                {
                    store.Open(OpenFlags.ReadOnly);
                    var certificate = store.Certificates.Find(X509FindType.FindByThumbprint, certificateHash, false)
                        .OfType<X509Certificate2>().FirstOrDefault(c => c.HasPrivateKey);
                    if (certificate != null)
                    {
                        return certificate;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// The certificate's RSA private key as an unencrypted PVK file.
        /// </summary>
        private static byte[] ToPvk(X509Certificate2 certificate)
        {
            byte[] keyBlob;
            using (var rsa = new RSACryptoServiceProvider())
            {
                rsa.ImportParameters(certificate.GetRSAPrivateKey().ExportParameters(true));
                keyBlob = rsa.ExportCspBlob(true);
            }

            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream))
            {
                writer.Write(PvkMagic);
                writer.Write(0u);
                writer.Write(KeyExchange);
                writer.Write(0u);
                writer.Write(0u);
                writer.Write((uint)keyBlob.Length);
                writer.Write(keyBlob);
                writer.Flush();
                return stream.ToArray();
            }
        }

        private static string Netsh(string arguments)
        {
            var info = new ProcessStartInfo("netsh", arguments) { UseShellExecute = false, RedirectStandardOutput = true, CreateNoWindow = true };
            using (var process = Process.Start(info))
            {
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }
    }
}
