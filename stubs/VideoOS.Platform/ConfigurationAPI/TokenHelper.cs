// Stand-in for the VMS SDK (VideoOS.*), the host that is not served: only the members the project calls.
namespace VideoOS.ConfigurationAPI
{
    public abstract class TokenHelper
    {
        public virtual string GetToken() => string.Empty;

        public virtual bool ValidateToken(string token) => false;
    }
}
