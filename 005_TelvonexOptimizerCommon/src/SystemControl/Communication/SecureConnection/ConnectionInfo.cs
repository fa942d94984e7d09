using System;

namespace Telvonex.OptimizerCommon.SystemControl.Communication.SecureConnection
{
    /// <summary>
    /// Represents a connection information object.
    /// </summary>
    public class ConnectionInfo
    {
        /// <summary>
        /// Initializes a new instance of <see cref="ConnectionInfo"/> class.
        /// </summary>
        /// <param name="address">The secure web socket address.</param>
        /// <param name="accessToken">The access token for the secure connection.</param>
        /// <param name="publicCertificateKey">The server public key.</param>
        /// <param name="expireTime">The token expiration time.</param>
        public ConnectionInfo(string address, string accessToken, string publicCertificateKey, DateTime expireTime)
        {
            Address = address;
            AccessToken = accessToken;
            PublicCertificateKey = publicCertificateKey;
            ExpireTimeUtc = expireTime.ToUniversalTime();
        }

        /// <summary>
        /// Gets the secure web socket address.
        /// </summary>
        public string Address { get; }

        /// <summary>
        /// Gets the access token for the secure connection.
        /// </summary>
        public string AccessToken { get; }

        /// <summary>
        /// Gets the public key.
        /// </summary>
        public string PublicCertificateKey { get; }

        /// <summary>
        /// Gets the expire time in UTC.
        /// </summary>
        public DateTime ExpireTimeUtc { get; }
    }
}
