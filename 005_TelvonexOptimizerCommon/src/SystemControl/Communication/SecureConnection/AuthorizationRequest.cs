using System;
using VideoOS.Platform;

namespace Telvonex.OptimizerCommon.SystemControl.Communication.SecureConnection
{
    /// <summary>
    /// Represents a authorization request object.
    /// </summary>
    public class AuthorizationRequest
    {
        /// <summary>
        /// Initializes a new instance of <see cref="AuthorizationRequest"/> class.
        /// </summary>
        /// <param name="source">The source FQID.</param>
        /// <param name="userSid">The user sid.</param>
        /// <param name="userName">The user name.</param>
        /// <param name="expireTime">The token expiration time.</param>
        /// <param name="authenticatedToken">The authenticated token from the VMS client.</param>
        /// <param name="secureOnly">Tells if truly scendatry connection is preferred.</param>
        public AuthorizationRequest(FQID source, string userSid, string userName, DateTime expireTime, string authenticatedToken, bool secureOnly)
        {
            Source = source;
            UserSid = userSid;
            UserName = userName;
            ExpireTimeUtc = expireTime.ToUniversalTime();
            AuthenticatedToken = authenticatedToken;
            SecureOnly = secureOnly;
        }

        /// <summary>
        /// Gets the source FQID.
        /// </summary>
        public FQID Source { get; }

        /// <summary>
        /// Gets the user sid.
        /// </summary>
        public string UserSid { get; }

        /// <summary>
        /// Gets the user name.
        /// </summary>
        public string UserName { get; }

        /// <summary>
        /// Gets the expire time in UTC.
        /// </summary>
        public DateTime ExpireTimeUtc { get; }

        /// <summary>
        /// Gets the authenticated token.
        /// </summary>
        public string AuthenticatedToken { get; }

        /// <summary>
        /// Gets if truly scendatry connection is preferred.
        /// </summary>
        public bool SecureOnly { get; }
    }
}
