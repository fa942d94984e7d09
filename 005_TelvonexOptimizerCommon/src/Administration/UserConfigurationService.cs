using Telvonex.LoggerRegistryConfig;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.ServiceModel;
using VideoOS.ConfigurationAPI;
using VideoOS.Platform;
using VideoOS.Platform.Login;
using VideoOS.Platform.Util;
using VideoOS.Platform.Util.Security;

namespace Telvonex.OptimizerCommon.Administration
{
    [Localizable(false)]
    public class UserConfigurationService : BaseConfigurationService, IUserConfigurationService
    {
        private readonly string roleFolderPath = $"/{"RoleFolder"}";

        public UserConfigurationService(ServerId siteId) : base(siteId) { }

        public bool IsSupported
        {
            get
            {
                // called from users to check if they have some role, and that role should exist even at 2017 R1
                if (ServiceSiteId == null) return false;
                // return true only if client platform version is same or newer,
                // otherwise IsAdmin method might throw internal sharing violation exception
                return XProtectVersionService.IsSameOrNewerClientVersion(XProtectVersions.Version2017R2);
            }
        }

        public bool IsAdmin()
        {
            try
            {
                // check the SecurityAccess first and see if admin role can be seen (if it works)
                return IsMemberOfAdminRole();
            }
            // In case the current login settings of the environment lack the required SPN in order
            // to make the method SecurityAccess.IsMember to the member of admin role. 
            // When load balancing in the XProtect Management Server is configured
            catch (MethodAccessException)
            {
                return false;
            }
            // the current security structure does not include Member of groups in 
            // the allow. Local System is used as top user, with impersonate this
            // works as users are member of the admin role
            catch (FaultException<ConfigurationFaultException.UnauthorizedAccessFault>)
            {
                return false;
            }
            // No accessible server has been validated for this process
            catch (NotAuthorizedMIPException)
            {
                return false;
            }
            // Appropriate exception when server is not accessible
            catch (CommunicationException)
            {
                return false;
            }
            // Thrown when config session is null.
            catch (ConfigApiClientConfigurationException)
            {
                return false;
            }
        }

        public IEnumerable<ConfigurationItem> GetMyRoles()
        {
            return GetAllRoles().Where(r => IsMemberOfRole(r.DisplayName));
        }

        /// <summary>
        /// This approach is easier than iterating over the accepted roles configuration
        /// items and calling ConfigurationApi.IsMemberOf over and over until true is returned
        /// </summary>
        /// <returns></returns>
        public bool IsMemberOfAdminRole()
        {
            if (EnvironmentManager.Instance.SmartClientInOfflineMode)
            {
                return false;
            }

            try
            {
                return LoginSettingsCache.LoginSettings
                    .Any(s => SecurityAccess.IsMember(Configuration.Instance.ServerFQID.ServerId,
                        s.UserIdentity, SecurityAccess.AdministratorRoleId.ToString()));
            }
            catch (FaultException<VMOExceptionDetail> e)
            {
                /*
                 * A message of value 'Unknown destination for message' will be returned if the user 
                 * of this method is not a member of the correct role.
                 */
                Log.Error("Admin check failed", e);
            }
            catch (TypeLoadException ex)
            {
                Tracker.Instance.TrackError("Type Load Error", ex, $"Type: {ex.TypeName} on {EnvironmentManager.Instance.EnvironmentProduct}");
            }

            return false;
        }

        public bool IsMemberOfRole(string roleName)
        {
            if (EnvironmentManager.Instance.SmartClientInOfflineMode)
            {
                return false;
            }

            try
            {
                var role = GetRole(roleName);
                if (role != null)
                {
                    var path = new VideoOS.Platform.Proxy.ConfigApi.ConfigurationItemPath(role.Path);
                    return LoginSettingsCache.LoginSettings.Any(s =>
                        SecurityAccess.IsMember(Configuration.Instance.ServerFQID.ServerId, s.UserIdentity, path.Id));
                }
            }
            catch (FaultException<VMOExceptionDetail> ex)
            {
                /*
                 * A message of value 'Unknown destination for message' will be returned if the user 
                 * of this method is not a member of the correct role.
                 */
                Log.Error("Member check failed", ex);
            }
            catch (TypeLoadException ex)
            {
                Tracker.Instance.TrackError("Type Load Error", ex, $"Type: {ex.TypeName} on {EnvironmentManager.Instance.EnvironmentProduct}");
            }

            return false;
        }

        public ConfigurationItem GetRole(string roleName)
        {
            return GetAllRoles().FirstOrDefault(i => i.DisplayName == roleName);
        }

        public ConfigurationItem CreateRole(string roleName, string description)
        {
            var roleFolder = ConfigurationService.GetItem(roleFolderPath);

            var item = InvokeMethod(ServiceSiteId, roleFolder, "AddRole", true);
            SetParameter(item, "Name", roleName);
            SetParameter(item, "Description", description);

            InvokeMethod(ServiceSiteId, item, "AddRole");

            var role = GetRole(roleName);
            if (role == null) throw new Exception("Role could not be found");

            return role;
        }

        public void SetPermission(ConfigurationItem role, string securityNamespace, string name, bool allow)
        {
            var item = InvokeMethod(ServiceSiteId, role, "ChangeOverallSecurityPermissions", true);
            SetParameter(item, "SecurityNamespace", securityNamespace);
            item = InvokeMethod(ServiceSiteId, item, "ChangeOverallSecurityPermissions", true);

            SetParameter(item, name, allow ? "Allow" : "Deny");
            InvokeMethod(ServiceSiteId, item, "ChangeOverallSecurityPermissions");
        }

        public bool HasPermission(ConfigurationItem role, string securityNamespace, string name)
        {
            var adminRoleProp = role.Properties.FirstOrDefault(c => c.Key == "Id");
            if (adminRoleProp != null && adminRoleProp.Value.Equals(SecurityAccess.AdministratorRoleId.ToString(), StringComparison.OrdinalIgnoreCase)) return true;

            ConfigurationItem item;
            try
            {
                item = InvokeMethod(ServiceSiteId, role, "ChangeOverallSecurityPermissions", true);
            }
            catch (FaultException<VideoOS.ConfigurationAPI.ConfigurationFaultException.ArgumentExceptionFault>)
            {
                return true;
            }
            SetParameter(item, "SecurityNamespace", securityNamespace);
            item = InvokeMethod(ServiceSiteId, item, "ChangeOverallSecurityPermissions", true);

            var permissions = item.Properties.FirstOrDefault(p => p.Key == name)?.Value;
            if (permissions == "Allow")
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Gets all roles from the Configuration Service.
        /// </summary>
        /// <returns>If the roles are retrieved successfully, returns the roles -
        /// Otherwise returns an empty list.</returns>
        public IList<ConfigurationItem> GetAllRoles()
        {
            try
            {
                return ConfigurationService.GetChildItems(roleFolderPath);
            }
            catch (TypeLoadException ex)
            {
                if (ex.TypeName == "VideoOS.Platform.Util.SpnFactory")
                {
                    Log.Error("Get all roles failed: Failed to load VideoOS.Platform.Util.SpnFactory. " +
                              $"Client most likely too old ({EnvironmentManager.Instance.EnvironmentProduct}).");
                }
                else
                {
                    throw;
                }
            }
            catch (TimeoutException)
            {
                Log.Error("Get all roles failed: Timeout");
            }
            catch (FaultException<VideoOS.ConfigurationAPI.ConfigurationFaultException.ArgumentExceptionFault> ex)
            {
                Log.Error($"Get all roles failed: {ex.Message}");
            }
            catch (CommunicationException ex)
            {
                Log.Error($"Server communication error: {ex.Message}");
            }
            catch (UriFormatException)
            {
                var message =
                    $"No valid server address (probably running video export). Address: {EnvironmentManager.Instance.CurrentSite.ServerId.ServerHostname}";
                Log.Info(message);
            }

            return new List<ConfigurationItem>();
        }
    }
}
