// Stand-in for the VMS SDK (VideoOS.*), the host that is not served: only the members the project calls.
using VideoOS.Platform.StandIn;

namespace VideoOS.Platform.Login
{
    /// <summary>The identity provider's access token of a login: a JWT signed by the site's IDP.</summary>
    public class IdentityTokenCache
    {
        private readonly LoginSettings loginSettings;

        internal IdentityTokenCache(LoginSettings loginSettings)
        {
            this.loginSettings = loginSettings;
        }

        public string Token => IdentityProvider.For(loginSettings.Uri).IssueToken(loginSettings.UserIdentity, loginSettings.NetworkCredential.UserName);
    }
}
