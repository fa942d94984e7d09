/*
 * Answers role and permission questions for the logged-in user and creates roles, working through
 * the configuration API under the role folder and through SecurityAccess membership checks. Every
 * role lookup goes through GetAllRoles, which turns expected connection and load failures into an
 * empty list. The membership checks turn failures into false rather than exceptions, use the first
 * cached login's identity, and return false in Smart Client offline mode. Permission changes use a
 * chain of method invocations, where each call returns the next InvokeInfo item to fill in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Telvonex.BodyWornCamera;
using Telvonex.LoggerRegistryConfig;
using VideoOS.ConfigurationAPI;
using VideoOS.Platform;
using VideoOS.Platform.Login;
using VideoOS.Platform.Util;
using VideoOS.Platform.Util.Security;
using VideoOS.Platform.Proxy.ConfigApi;

namespace Telvonex.OptimizerCommon.Administration
{

    [System.ComponentModel.Localizable(false)]
    internal class UserConfigurationService : BaseConfigurationService, IUserConfigurationService
    {
        /// <summary>
        /// Path of the folder whose children are the roles; used both to list roles and as the
        /// target of AddRole.
        /// </summary>
        private readonly string roleFolderPath = string.Format("/{0}", "RoleFolder");

        public UserConfigurationService(ServerId siteId)
            : base(siteId)
        {
        }

        public bool IsSupported
        {
            get
            {
                if (ServiceSiteId == null)
                {
                    return false;
                }
                // Only the client version is compared here, against the 11.2 value of 2017 R2.
                return XProtectVersionService.IsSameOrNewerClientVersion(XProtectVersions.Version2017R2);
            }
        }

        public bool IsAdmin()
        {
            try
            {
                // Only the five exception types below become false; any other exception from the
                // admin check reaches the caller.
                return IsMemberOfAdminRole();
            }
            catch (MethodAccessException e)
            {
                return false;
            }
            catch (FaultException<ConfigurationFaultException.UnauthorizedAccessFault> e)
            {
                return false;
            }
            catch (NotAuthorizedMIPException e)
            {
                return false;
            }
            catch (CommunicationException e)
            {
                return false;
            }
            catch (ConfigApiClientConfigurationException e)
            {
                return false;
            }
        }

        public IEnumerable<ConfigurationItem> GetMyRoles()
        {
            // The query is deferred, so membership is checked only when the result is enumerated.
            // Each IsMemberOfRole call fetches the role list again through GetRole, so checking n
            // roles costs n+1 list requests.
            return GetAllRoles().Where(r => IsMemberOfRole(r.DisplayName));
        }

        public bool IsMemberOfAdminRole()
        {
            if (EnvironmentManager.Instance.SmartClientInOfflineMode)
            {
                return false;
            }

            try
            {
                // Membership is tested against the fixed administrator role id, with the first
                // entry of the login settings cache as the user.
                return SecurityAccess.IsMember(Configuration.Instance.ServerFQID.ServerId, LoginSettingsCache.LoginSettings[0].UserIdentity, SecurityAccess.AdministratorRoleId.ToString());
            }
            catch (FaultException<VMOExceptionDetail> e)
            {
                Log.Error("Admin check failed", e);
            }
            catch (TypeLoadException e)
            {
                Tracking.Tracker.Instance.TrackError("Type Load Error", e, string.Format("Type: {0} on {1}", e.TypeName, EnvironmentManager.Instance.EnvironmentProduct));
            }
            // Both logged failures and tracked failures end here as false.
            return false;
        }

        /// <summary>
        /// Validates if the user is a member of a certain Role
        /// </summary>
        public bool IsMemberOfRole(string roleName)
        {
            if (EnvironmentManager.Instance.SmartClientInOfflineMode)
            {
                return false;
            }

            try
            {
                // The lookup is by display name, so with duplicate names the first role listed is
                // used; an unknown name falls through to false.
                var userRole = GetRole(roleName);
                if (userRole != null)
                {
                    // The membership check needs the role's id, which is taken from the item's
                    // path rather than from its name.
                    var relPath = new ConfigurationItemPath(userRole.Path);
                    return SecurityAccess.IsMember(Configuration.Instance.ServerFQID.ServerId, LoginSettingsCache.LoginSettings[0].UserIdentity, relPath.Id);
                }
            }
            catch (FaultException<VMOExceptionDetail> e)
            {
                Log.Error("Member check failed", e);
            }
            catch (TypeLoadException e)
            {
                Tracking.Tracker.Instance.TrackError("Type Load Error", e, string.Format("Type: {0} on {1}", e.TypeName, EnvironmentManager.Instance.EnvironmentProduct));
            }
            return false;
        }

        public ConfigurationItem GetRole(string roleName)
        {
            // Exact, case-sensitive match on the display name; an empty list from GetAllRoles
            // gives null.
            return GetAllRoles().FirstOrDefault(i => i.DisplayName == roleName);
        }

        public ConfigurationItem CreateRole(string roleName, string description)
        {
            var roleFolder = ConfigurationService.GetItem(roleFolderPath);
            // The first call yields the AddRole form, which is filled with the name and
            // description; the second call, with the flag cleared, creates the role.
            var invokeInfo = InvokeMethod(ServiceSiteId, roleFolder, "AddRole", true, TimeSpan.FromSeconds(0));

            SetParameter(invokeInfo, "Name", roleName, true);
            SetParameter(invokeInfo, "Description", description, true);

            InvokeMethod(ServiceSiteId, invokeInfo, "AddRole", false, TimeSpan.FromSeconds(0));

            // Success is judged by finding a role with that name afterwards.
            var item = GetRole(roleName);
            if (item == null)
            {
                throw new Exception("Role could not be found");
            }

            return item;
        }

        public void SetPermission(ConfigurationItem role, string securityNamespace, string name, bool allow)
        {
            // Takes three calls. The first returns a form for choosing the security namespace, the
            // second, still with the flag set, returns the form listing that namespace's
            // permissions, and the third runs the change with the chosen permission set.
            var invoke = InvokeMethod(ServiceSiteId, role, "ChangeOverallSecurityPermissions", true, TimeSpan.FromSeconds(0));
            SetParameter(invoke, "SecurityNamespace", securityNamespace, true);

            invoke = InvokeMethod(ServiceSiteId, invoke, "ChangeOverallSecurityPermissions", true, TimeSpan.FromSeconds(0));
            // The permission name is the parameter key, and its value is Allow or Deny.
            SetParameter(invoke, name, allow ? "Allow" : "Deny", true);

            InvokeMethod(ServiceSiteId, invoke, "ChangeOverallSecurityPermissions", false, TimeSpan.FromSeconds(0));
        }

        public bool HasPermission(ConfigurationItem role, string securityNamespace, string name)
        {
            var id = role.Properties.FirstOrDefault(c => c.Key == "Id");
            // The administrator role counts as having every permission without a server call; its
            // id is compared case-insensitively.
            if (id != null && id.Value.Equals(SecurityAccess.AdministratorRoleId.ToString(), StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            ConfigurationItem invokeResult;
            try
            {
                invokeResult = InvokeMethod(ServiceSiteId, role, "ChangeOverallSecurityPermissions", true, TimeSpan.FromSeconds(0));
            }
            catch (FaultException<ConfigurationFaultException.ArgumentExceptionFault> e)
            {
                // An argument fault while opening the permission form is treated as granted.
                return true;
            }
            SetParameter(invokeResult, "SecurityNamespace", securityNamespace, true);
            invokeResult = InvokeMethod(ServiceSiteId, invokeResult, "ChangeOverallSecurityPermissions", true, TimeSpan.FromSeconds(0));
            // The permission is read from the namespace form without running the method; a missing
            // key, or any value other than exactly Allow, gives false.
            var permission = invokeResult.Properties.FirstOrDefault(p => p.Key == name);

            if (permission != null && permission.Value == "Allow")
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Scans the environment manager for roles
        /// </summary>
        public IList<ConfigurationItem> GetAllRoles()
        {
            try
            {
                return ConfigurationService.GetChildItems(roleFolderPath);
            }
            catch (TypeLoadException e)
            {
                // A missing SpnFactory type is logged and yields the empty list; any other type
                // load failure is rethrown.
                if (e.TypeName == "VideoOS.Platform.Util.SpnFactory")
                {
                    Log.Error("Get all roles failed: Failed to load VideoOS.Platform.Util.SpnFactory. Client most likely too old (" + EnvironmentManager.Instance.EnvironmentProduct + ").");
                }
                else
                {
                    throw;
                }
            }
            catch (TimeoutException e)
            {
                Log.Error("Get all roles failed: Timeout");
            }
            catch (FaultException<ConfigurationFaultException.ArgumentExceptionFault> e)
            {
                Log.Error("Get all roles failed: " + e.Message);
            }
            catch (CommunicationException e)
            {
                Log.Error("Server communication error: " + e.Message);
            }
            catch (UriFormatException e)
            {
                Log.Info("No valid server address (probably running video export). Address: " + EnvironmentManager.Instance.CurrentSite.ServerId.ServerHostname);
            }


            // Every logged failure ends here, so callers cannot tell an empty role folder from a
            // failed lookup.
            return new List<ConfigurationItem>();
        }
    }
}
