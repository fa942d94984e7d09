/*
 * Identifies a device source by a text id and a port, with equality that ignores the id's letter
 * case. It derives a serial number shaped like a MAC address. The == operator, Equals and
 * GetHashCode follow the same case-insensitive rule, so instances work as dictionary keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace Telvonex.BodyWornCamera
{
    [DataContract]
    public class SourceId
    {
        internal SourceId(string id, int port)
        {
            Id = id;
            Port = port;
        }

        [DataMember]
        public string Id { get; private set; }

        [DataMember]
        public int Port {  get; private set; }

        public static bool operator ==(SourceId s1, SourceId s2)
        {
            // Casting to object makes these plain reference null checks, which avoids calling this
            // operator again recursively.
            if ((object)s1 == null)
            {
                return (object)s2 == null;
            }

            if ((object)s2 == null)
            {
                return (object)s1 == null;
            }

            return s1.Equals(s2);
        }
        public static bool operator !=(SourceId s1, SourceId s2)
        {
            return !(s1 == s2);
        }

        public override string ToString()
        {
            // For Id "cam7" and port 554 this gives "cam7-554". This text is what ToSerialNumber
            // hashes.
            return $"{Id}-{Port}";
        }

        public string ToSerialNumber(bool useMD5)
        {
            const string hexPattern = "^[0-9a-fA-F]{12}$";
            const int macLength = 12;

            // An id of exactly 12 hex digits is treated as a MAC, and the port is ignored. For
            // example, "a1b2c3d4e5f6" becomes "A1:B2:C3:D4:E5:F6".
            if (Regex.IsMatch(Id, hexPattern))
            {
                var result = Enumerable.Range(0, Id.Length / 2)
                      .Select(i => Id.Substring(i * 2, 2).ToUpperInvariant());
                return string.Join(":", result);
            }
            else
            {
                // Any other id is hashed from ToString, so the port counts and the id's case is
                // kept. The first six hash bytes become colon-joined uppercase hex pairs. MD5 and
                // SHA1 give different results, so the same flag must be passed every time to get a
                // stable serial.
                if (useMD5)
                {
                    using (var md5 = MD5.Create())
                    {
                        var hash = md5.ComputeHash(Encoding.UTF8.GetBytes(ToString()));
                        var macId = BitConverter.ToString(hash.Take(macLength / 2).ToArray()).Replace("-", ":");
                        return macId;
                    }
                }
                else
                {
                    using (var sha1 = SHA1.Create())
                    {
                        var hash = sha1.ComputeHash(Encoding.UTF8.GetBytes(ToString()));
                        var macId = BitConverter.ToString(hash.Take(macLength / 2).ToArray()).Replace("-", ":");
                        return macId;
                    }
                }
            }
        }


        public override bool Equals(object obj)
        {
            return obj is SourceId && Equals(obj as SourceId);
        }

        public override int GetHashCode()
        {
            // Unchecked lets the multiplication wrap on overflow. The id is hashed ignoring case so
            // ids that differ only in case hash the same, which matches Equals.
            return unchecked(((1618468294 * -1521134295 + StringComparer.OrdinalIgnoreCase.GetHashCode(Id)) * -1521134295) + Port.GetHashCode());
        }

        private bool Equals(SourceId other)
        {
            if (this.Id.Equals(other.Id, StringComparison.OrdinalIgnoreCase))
            {
                return Port.Equals(other.Port);
            }

            return false;
        }
    }
}
