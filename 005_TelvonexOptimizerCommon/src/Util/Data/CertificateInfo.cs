/*
 * Describes the certificate a server is expected to present: its subject, its public key text and
 * the SSL policy errors it is checked for. It round-trips through JSON.
 */
using System;
using System.Net.Security;
using System.Text;
using Newtonsoft.Json;

namespace Telvonex.OptimizerCommon.Util.Data
{
    public class CertificateInfo
    {
        // Used for initialization without parameters
        public CertificateInfo()
        {
            Subject = string.Empty;
            PublicKeyString = string.Empty;
        }

        /// <summary>
        /// Json.NET binds the JSON properties to these parameters by name, which lets the private
        /// setters be filled during deserialization.
        /// </summary>
        [JsonConstructor]
        public CertificateInfo(string subject, string publicKeyString, System.Net.Security.SslPolicyErrors errors)
        {
            Subject = subject;
            PublicKeyString = publicKeyString;
            Errors = errors;
        }

        /// <summary>
        /// The common name of the peer. The server must have a certificate with CN=[Common Name]
        /// </summary>
        [JsonProperty("subject")]
        public string Subject { get; private set; }

        /// <summary>
        /// The server must have a certificate that has a Public Key that matches this
        /// </summary>
        [JsonProperty("publicKeyString")]
        public string PublicKeyString { get; private set; }

        /// <summary>
        /// The peer (server) will be checked for these errors
        /// </summary>
        [JsonProperty("errors")]
        public System.Net.Security.SslPolicyErrors Errors { get; private set; }

        /// <summary>
        /// True only when both strings are null or empty and no policy errors are set, as with the
        /// parameterless constructor.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                return string.IsNullOrEmpty(Subject) &&
                       string.IsNullOrEmpty(PublicKeyString) &&
                       Errors == System.Net.Security.SslPolicyErrors.None;
            }
        }

        /// <summary>
        /// Considers only Errors; the subject and the public key play no part.
        /// </summary>
        public bool IsValid
        {
            get { return Errors == System.Net.Security.SslPolicyErrors.None; }
        }

        /// <summary>
        /// Puts each comma-separated part of the subject on its own trimmed line, followed by the
        /// key line; "CN=a, O=b" gives "CN=a", "O=b" and then "PublicKey=...".
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            // First Common Name
            if (!string.IsNullOrEmpty(Subject))
            {
                foreach (string s in Subject.Split(','))
                {
                    sb.AppendLine(s.Trim());
                }
            }

            sb.AppendLine("PublicKey=" + PublicKeyString);
            return sb.ToString();
        }
    }
}
