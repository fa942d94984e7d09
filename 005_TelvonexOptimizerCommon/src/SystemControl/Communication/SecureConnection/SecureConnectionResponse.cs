/*
 * Holds the reply to a secure connection request: address, access token, server public key and
 * expiry. SecureConnectionClient copies these into a ConnectionInfo.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Telvonex.OptimizerCommon.SystemControl.Communication.SecureConnection
{
    [DataContract]
    [Localizable(false)]
    internal class SecureConnectionResponse
    {
        [JsonConstructor]
        public SecureConnectionResponse(string address, string accessToken, string publicCertificateKey, DateTime expireTime)
        {
            Address = address;
            AccessToken = accessToken;
            PublicCertificateKey = publicCertificateKey;
            // ExpireTime is stored as it was decoded, and conversion to UTC happens only when
            // ConnectionInfo is built from it.
            ExpireTime = expireTime;
        }

        [DataMember]
        public string Address { get; }

        [DataMember]
        public string AccessToken { get; }

        [DataMember]
        public string PublicCertificateKey { get; }

        [DataMember]
        public DateTime ExpireTime { get; }
    }
}
