/*
 * Identifies a recording by its token string with value equality: ids with the same token compare
 * equal and hash alike, so an id can serve as a dictionary key. The copy constructor takes its
 * token from another id.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Telvonex.BodyWornCamera.Recording
{
    [DataContract]
    public class RecordingId
    {
        public RecordingId(string token)
        {
            Token = token;
        }

        public RecordingId(RecordingId recordingId)
        {
            Token = recordingId.Token;
        }

        [DataMember]
        public string Token { get; private set; }

        /// <summary>
        /// Handles nulls before calling Equals: two nulls are equal, and a null is never equal to a
        /// non-null id.
        /// </summary>
        public static bool operator ==(RecordingId r1, RecordingId r2)
        {
            if (ReferenceEquals(r1, null))
            {
                return ReferenceEquals(r2, null);
            }

            if (ReferenceEquals(r2, null))
            {
                return ReferenceEquals(r1, null);
            }

            return r1.Equals(r2);
        }

        public static bool operator !=(RecordingId r1, RecordingId r2)
        {
            return !(r1 == r2);
        }

        /// <summary>
        /// A null token prints as an empty string.
        /// </summary>
        public override string ToString()
        {
            return Token ?? "";
        }

        public override bool Equals(object obj)
        {
            return obj is RecordingId && Equals(obj as RecordingId);
        }

        /// <summary>
        /// Built from Token alone, which keeps it consistent with Equals; a null token hashes to
        /// the constant.
        /// </summary>
        public override int GetHashCode()
        {
            return -524128606 + EqualityComparer<string>.Default.GetHashCode(Token);
        }

        /// <summary>
        /// Ordinal, case-sensitive comparison in which two null tokens count as equal.
        /// </summary>
        private bool Equals(RecordingId other)
        {
            return string.Equals(Token, other.Token);
        }
    }
}
