/*
 * Logs this service into a VMS management server through the VideoOS SDK using one stored
 * connection info, and logs it out again. The constructor initializes the SDK environment and
 * LogoutAsync uninitializes it. LoginAsync and LogoutAsync do their work on the thread pool, and
 * loginLock keeps the SDK environment calls made by IsLoggedIn, login and logout from overlapping.
 * A login stands only when the user is also verified as an administrator.
 */
using Telvonex.ApplicationTracking;
using Telvonex.BodyWornCamera.Service.ConnectionInfo;
using Telvonex.OptimizerCommon.Administration;
using Telvonex.LoggerRegistryConfig;
using System;
using System.Reflection;
using System.Threading.Tasks;
using VideoOS.Platform;
using VideoOS.Platform.ConfigurationItems;

namespace Telvonex.BodyWornCameraService.Vms
{
    class XProtectVmsService : IVmsService
    {
        const string ManufacturerName = "Telvonex Communications AB";
        readonly string version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
        readonly string integrationName = BodyWornCamera.Constants.ProductName;
        /// <summary>
        /// Passed to the SDK Login together with the name, version and manufacturer to identify
        /// this integration.
        /// </summary>
        readonly Guid integrationId = new Guid("14012F27-EDB6-4A9A-8C61-F4D90BB4B0FD");

        readonly object loginLock = new object();

        XProtectConnectionInfo connectionInfo;


        public XProtectVmsService(XProtectConnectionInfo connectionInfo)
        {
            this.connectionInfo = connectionInfo;

            VideoOS.Platform.SDK.Environment.Initialize();
        }

        public bool IsLoggedIn
        {
            get
            {
                lock (loginLock)
                {
                    try
                    {
                        // The address is parsed on every check, and one that is not a valid URI
                        // counts as logged out instead of throwing.
                        return VideoOS.Platform.SDK.Environment.IsLoggedIn(new Uri(connectionInfo.ServerAddress));
                    }
                    catch (UriFormatException)
                    {
                        LoggerRegistryConfig.Log.Debug($"IsLoggedIn: Invalid URL in connection info: {connectionInfo.ServerAddress}");
                        return false;
                    }
                }
            }
        }

        public Task LoginAsync()
        {

            return Task.Run(() =>
            {
                if (IsLoggedIn)
                {
                    return;
                }

                // Credentials are checked before any SDK call, so invalid ones fail without
                // contacting the server.
                if (!connectionInfo.IsValidCredential)
                {
                    throw new InvalidCredentialsMIPException("Invalid credential");
                }


                var userName = connectionInfo.UserName;
                // Only Negotiate logins get a domain prefix: domain D and user U give D\U, while
                // Basic uses the plain user name.
                if (!connectionInfo.BasicAuthentication && !string.IsNullOrWhiteSpace(connectionInfo.Domain))
                {
                    userName = connectionInfo.Domain + @"\" + connectionInfo.UserName;
                }

                lock (loginLock)
                {
                    var uri = new UriBuilder(connectionInfo.ServerAddress).Uri;
                    var credentialCache = VideoOS.Platform.Login.Util.BuildCredentialCache(uri, userName, connectionInfo.Password, connectionInfo.BasicAuthentication ? "Basic" : "Negotiate");
                    // The server must be added with its credentials before Login. After a failed
                    // login it is removed again, so a retry adds it afresh.
                    VideoOS.Platform.SDK.Environment.AddServer(false, uri, credentialCache, false);
                    try
                    {
                        VideoOS.Platform.SDK.Environment.Login(uri, integrationId, integrationName,
                            version, ManufacturerName, false);
                    }
                    catch (Exception ex)
                    {
                        LoggerRegistryConfig.Log.Error("Login failed. " + ex.Message);
                        VideoOS.Platform.SDK.Environment.RemoveServer(uri);
                        throw;
                    }
                }

                // Runs after the lock is released. A user without admin rights is logged out, and
                // the task faults with UnauthorizedAccessException.
                if (!VerifyUserPrivileges())
                {
                    LoggerRegistryConfig.Log.Error("Failed to verify user privileges");
                    LogoutAsync().Wait();
                    throw new System.UnauthorizedAccessException("User does not have administrator rights");
                }
            });
        }

        public Task LogoutAsync()
        {
            return Task.Run(() =>
            {
                // Logging out while not logged in does nothing, and the SDK then stays
                // initialized.
                if (!IsLoggedIn)
                {
                    return;
                }

                lock (loginLock)
                {
                    VideoOS.Platform.SDK.Environment.Logout();
                    VideoOS.Platform.SDK.Environment.RemoveServer(new Uri(connectionInfo.ServerAddress));
                    VideoOS.Platform.SDK.Environment.UnInitialize();
                }
            });
        }

        bool VerifyUserPrivileges()
        {
            try
            {
                // Any failure here, including a missing master site, is tracked and treated as no
                // admin rights.
                var userConfigurationService = new UserConfigurationService(EnvironmentManager.Instance.MasterSite.ServerId);
                if (!userConfigurationService.IsAdmin())
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                TrackerFactory.Instance.TrackError("Verify User Privileges Error", e);
                return false;
            }
            return true;
        }
    }
}
