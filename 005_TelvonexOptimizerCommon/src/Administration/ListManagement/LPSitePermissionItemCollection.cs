/*
 * Describes the permission items that guard license plate lists on the master site. The
 * constructor hands the base collection a fixed kind GUID and four security actions. The list
 * service checks the public edit and read action ids per list to decide what a non-admin user
 * sees.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Telvonex.OptimizerCommon.Properties;
using Telvonex.OptimizerCommon.RoleSettings;
using VideoOS.Platform;
using VideoOS.Platform.Admin;

namespace Telvonex.OptimizerCommon.Administration.ListManagement
{
    public class LpSitePermissionItemCollection : PermissionItemCollection
    {
        /// <summary>
        /// A non-admin user sees a list only when both this action and ReadActionId are granted for
        /// it. Migration of old role data also grants both.
        /// </summary>
        [Localizable(false)]
        public static readonly string EditActionId = "EDIT_LICENSE_PLATES";

        [Localizable(false)]
        public static readonly string WriteActionId = "GENERIC_WRITE";

        [Localizable(false)]
        public static readonly string ReadActionId = "GENERIC_READ";

        /// <summary>
        /// This kind GUID, together with the master server id and plugin id, identifies these
        /// permission items to the base collection.
        /// </summary>
        [Localizable(false)]
        private static Guid lpSiteMIPKind = new Guid("8489D58F-9FF4-4E0F-A6CE-554A6E94D107");

        public LpSitePermissionItemCollection() : base(
            EnvironmentManager.Instance.MasterSite.ServerId,
            Definitions.CameraAssistantPluginId,
            lpSiteMIPKind,
            new List<SecurityAction>
            {
                new SecurityAction(WriteActionId, Resources.RoleSettingWriteLicensePlateList),
                new SecurityAction(ReadActionId, Resources.RoleSettingReadLicensePlateList),
                new SecurityAction("ADMIN_SECURITY", Resources.RoleSettingSecurityLicensePlateList),
                new SecurityAction(EditActionId, Resources.RoleSettingEditLicensePlateList)

            },
            null)
        {
        }
    }
}
