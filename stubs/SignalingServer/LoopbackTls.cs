// Stand-in for the body-worn system's signaling server (the camera system's server, not on these machines): its TLS serving, which the tests' HTTPS server shares.
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

namespace SignalingServerStandIn
{
    /// <summary>A self-signed certificate made with openssl (Mono has no CertificateRequest), and the accepting of TLS clients.</summary>
    public static class LoopbackTls
    {
        /// <summary>Writes key.pem, cert.pem and server.pfx to the folder; subject is openssl's -subj argument and any more options.</summary>
        public static X509Certificate2 CreateCertificate(string folder, string subject)
        {
            var key = Path.Combine(folder, "key.pem");
            var pfx = Path.Combine(folder, "server.pfx");
            var certificateFile = Path.Combine(folder, "cert.pem");
            Openssl($"req -x509 -newkey rsa:2048 -nodes -days 2 -subj {subject} -keyout \"{key}\" -out \"{certificateFile}\"");
            Openssl($"pkcs12 -export -inkey \"{key}\" -in \"{certificateFile}\" -out \"{pfx}\" -passout pass:pw -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1");
            return new X509Certificate2(pfx, "pw", X509KeyStorageFlags.Exportable);
        }

        /// <summary>Serves each client the listener accepts on a task of its own, until the listener stops.</summary>
        public static async Task AcceptAsync(TcpListener listener, Action<TcpClient> serve)
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = await listener.AcceptTcpClientAsync();
                }
                catch (Exception)
                {
                    return;
                }

                _ = Task.Run(() => serve(client));
            }
        }

        private static void Openssl(string arguments)
        {
            using (var process = Process.Start(new ProcessStartInfo("openssl", arguments) { UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true }))
            {
                var output = process.StandardOutput.ReadToEndAsync();
                process.StandardError.ReadToEnd();
                process.WaitForExit();
                output.Wait();
            }
        }
    }
}
