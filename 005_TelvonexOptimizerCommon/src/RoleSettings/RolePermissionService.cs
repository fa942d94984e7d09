/*
 * Decides whether the logged-on user may use a feature, and lists features as security actions.
 * IsFeatureEnabled fills two static caches on its first use after logon: the admin flag and the
 * stored role-setting configuration. Because they are static, every instance shares them. Admins
 * pass at once. Other users go through HasPermission only when role settings are enabled or the
 * feature is permanent.
 */
using Telvonex.LoggerRegistryConfig;
using Telvonex.OptimizerCommon.Administration;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using VideoOS.Platform;
using VideoOS.Platform.Admin;
using VideoOS.Platform.Util;

namespace Telvonex.OptimizerCommon.RoleSettings
{
    [Localizable(false)]
    public class RolePermissionService : IRolePermissionService
    {
        static RoleSettingConfiguration roleSettingConfiguration;
        /// <summary>
        /// Null until the first logged-on check, then holds the admin result for the life of the
        /// process.
        /// </summary>
        static bool? isAdmin = null;
        public bool IsFeatureEnabled(Feature feature)
        {
            try
            {
                if (EnvironmentManager.Instance.ApplicationLoggedOn)
                {

                    if (!isAdmin.HasValue)
                    {
                        IUserConfigurationService userConfigurationService =
                            new UserConfigurationService(EnvironmentManager.Instance.MasterSite.ServerId);
                        isAdmin = userConfigurationService.IsAdmin();
                    }

                    if (isAdmin.Value)
                    {
                        return true;
                    }
                    if (roleSettingConfiguration==null)
                    {
                        roleSettingConfiguration = new RoleSettingService().Load();
                    }
                    // Example: with role settings off, a non-permanent feature returns true
                    // without a check, while a permanent one still needs the permission.
                    if (roleSettingConfiguration.EnableRoleSettings || feature.IsPermanent)
                    {
                        return HasPermission(feature.Id);
                    }
                    return true;
                }

                // When no user is logged on, the check is logged and returns false.
                Log.Error($"Role settings check failed (\"{feature.Text}\"). User not logged in.");
                return false;
            }
            catch (MissingMethodException)
            {
                // A method missing at runtime counts as enabled; any other exception is tracked
                // and ends in false.
                return true;
            }
            catch (Exception e)
            {
                Tracker.Instance.TrackError("IsFeatureEnabled Check Error ", e);
            }
            return false;
        }

        public List<SecurityAction> GetSecurityActions(bool onlyPermanentActions)
        {
            var securityActions = new List<SecurityAction>();

            // Permanent features come first; the rest are appended only when onlyPermanentActions
            // is false.
            foreach ( var feature in Features.GetPermanentFeatures() )
            {
                securityActions.Add(new SecurityAction(feature.Id, feature.Text));
            }

            if (onlyPermanentActions)
                return securityActions;

            foreach (var feature in Features.GetFeatures())
            {
                securityActions.Add(new SecurityAction(feature.Id, feature.Text));
            }

            return securityActions;
        }
        private static readonly string AdminRootNodeKind = "6AD068B4-E959-4412-BF27-DCE6B3F7A670";

        private bool HasPermission(string featureId)
        {
            try
            {
                // A denial arrives as NotAuthorizedMIPException; other exceptions reach
                // IsFeatureEnabled, which turns them into false.
                SecurityAccess.CheckPermission(new Guid(AdminRootNodeKind), featureId);
                return true;
            }
            catch (NotAuthorizedMIPException)
            {
                return false;
            }
        }
    }
}
