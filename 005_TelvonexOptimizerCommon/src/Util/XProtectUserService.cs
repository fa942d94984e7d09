/*
 * Derives user identifiers from the cached XProtect login settings: a hashed id for logging, and a
 * path of environment type, then basic or windows, then account name. GetUserId catches every
 * failure and returns an empty string, while GetUserClientPath throws when no login setting has an
 * account name.
 */
using System;
using System.ComponentModel;
using System.Linq;
using VideoOS.Platform;
using VideoOS.Platform.Login;

namespace Telvonex.OptimizerCommon.Util
{
    [Localizable(false)]
    public class XProtectUserService
    {
        /// <summary>
        /// Returns user id that can be used in consistent logs.
        /// Retrieves according to the LoginSettingsCache.LoginSettings.UserIdentity
        /// </summary>
        /// <returns></returns>
        public string GetUserId()
        {
            try
            {
                // Only the first login setting is used; a null cache or an empty list leaves
                // identity null.
                string identity = LoginSettingsCache.LoginSettings?.FirstOrDefault()?.UserIdentity;

                if (identity != null)
                {
                    return CreateUserId(identity);
                }
            }
            catch (Exception ex)
            {
                Tracker.Instance.TrackError("Get XProtect User Id Failed", ex);
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns user client path that can be used for determining impersonation user.
        /// Throws exception if LoginSettingsCache.LoginSettings is null or empty.
        /// </summary>
        /// <returns></returns>
        public string GetUserClientPath()
        {
            var settings = LoginSettingsCache.LoginSettings;

            if (settings == null)
            {
                throw new Exception("No login settings available.");
            }

            // Skips null entries and entries whose account name is blank, and takes the first one
            // that has a name.
            var loginSetting = settings.FirstOrDefault(s => !string.IsNullOrWhiteSpace(s?.UserInformation?.AccountName));
            if (loginSetting == null)
            {
                throw new Exception("No login settings with account name available " +
                                    $"(login settings count: {settings.Count}).");
            }

            var accountName = loginSetting.UserInformation.AccountName;
            var isBasicUser = loginSetting.IsBasicUser;

            if (!string.IsNullOrWhiteSpace(accountName))
            {
                var environmentType = EnvironmentManager.Instance.EnvironmentType.ToString();
                if (isBasicUser)
                {
                    // Example: account name op1 as a basic user gives <EnvironmentType>\basic\op1,
                    // otherwise <EnvironmentType>\windows\op1.
                    return environmentType + @"\basic\" + accountName;
                }
                return environmentType + @"\windows\" + accountName;
            }
            throw new Exception($"Could not get username (Basic user: {isBasicUser})");
        }

        private string CreateUserId(string userId)
        {
            // Appends a constant salt string to the identity and hashes the combination to form
            // the id that GetUserId returns.
            var salt = "SALT_PLACEHOLDER";
            return HashUtil.GetHashedId(userId + salt);
        }
    }
}
