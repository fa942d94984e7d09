// Stand-in for the VMS SDK (VideoOS.*), the host that is not served: only the members the project calls.
namespace VideoOS.Platform.Login
{
    /// <summary>The account a login was made with.</summary>
    public class UserInformation
    {
        internal UserInformation(string accountName)
        {
            AccountName = accountName;
        }

        public string AccountName { get; }
    }
}
