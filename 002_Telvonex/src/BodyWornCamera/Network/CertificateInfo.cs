/*
 * Holds the subject and public key string of a server certificate, read-only after construction;
 * the parameterless constructor gives empty strings rather than nulls.
 */
using System;
using System.Text;

namespace Telvonex.BodyWornCamera.Network
{
    [Serializable]
    public class CertificateInfo
    {
        public CertificateInfo()
        {
            Subject = string.Empty;
            PublicKeyString = string.Empty;
        }

        public CertificateInfo(string subject, string publicKeyString)
        {
            Subject = subject;
            PublicKeyString = publicKeyString;
        }

        public string Subject { get; }

        public string PublicKeyString { get; }

        /// <summary>
        /// Puts each comma-separated part of the subject on its own trimmed line, then the key
        /// line; a subject "CN=a, O=b" gives "CN=a", "O=b", "PublicKey=…". A null or empty subject
        /// gives only the key line.
        /// </summary>
        public override string ToString()
        {
            StringBuilder strb = new StringBuilder();
            if (!string.IsNullOrEmpty(Subject))
            {
                foreach (string name in Subject.Split(','))
                {
                    strb.AppendLine(name.Trim());
                }
            }

            strb.AppendLine("PublicKey=" + PublicKeyString);
            return strb.ToString();
        }
    }
}
