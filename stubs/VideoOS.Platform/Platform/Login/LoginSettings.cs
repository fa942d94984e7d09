// Stand-in for the VMS SDK (VideoOS.*), the host that is not served: only the members the project calls.
using System;
using System.Net;

namespace VideoOS.Platform.Login
{
    public class LoginSettings
    {
        public LoginSettings(Uri uri, NetworkCredential networkCredential, ServerId serverId, string userIdentity, string token)
        {
            Uri = uri;
            NetworkCredential = networkCredential;
            ServerId = serverId;
            UserIdentity = userIdentity;
            Token = token;
        }

        public Uri Uri { get; }
        public NetworkCredential NetworkCredential { get; }
        public ServerId ServerId { get; }
        public string UserIdentity { get; }
        public string Token { get; }
        /// <summary>
        /// Always false in this stub, unlike the SDK, whose LoginSettings reports whether the login
        /// was made with an OAuth identity.
        /// </summary>
        public bool IsOAuthIdentity => false;
        public bool IsBasicUser { get; set; }
        public IdentityTokenCache IdentityTokenCache => new IdentityTokenCache(this);
        public UserInformation UserInformation => new UserInformation(NetworkCredential?.UserName);
    }
}
