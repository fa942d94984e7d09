// Stand-in for the VMS SDK (VideoOS.*), the host that is not served: only the members the project calls.
using System;
using System.Linq;
using VideoOS.Platform.StandIn;

namespace VideoOS.Platform.Util
{
    public static class SecurityAccess
    {
        public static readonly Guid AdministratorRoleId = new Guid("1b3c2f3a-2ae0-4a3c-9a4a-6c5d0a5b0f01");

        /// <summary>True when the role (by id) lists the user identity among its users.</summary>
        public static bool IsMember(ServerId serverId, string userIdentity, string roleId)
        {
            var site = VmsSite.Current ?? throw new NotAuthorizedMIPException("Not logged in");
            var role = site.Find("Role[" + roleId + "]") ?? site.ItemsOfType("Role").FirstOrDefault(r =>
                r.Properties.Any(p => p.Key == "Id" && string.Equals(p.Value, roleId, StringComparison.OrdinalIgnoreCase)));
            var users = role?.Properties.FirstOrDefault(p => p.Key == "Users")?.Value ?? string.Empty;
            return users.Split(';').Contains(userIdentity);
        }

        /// <summary>The stand-in grants every action to members of the administrators role only.</summary>
        public static void CheckPermission(Guid kind, string securityActionId)
        {
            var site = VmsSite.Current ?? throw new NotAuthorizedMIPException("Not logged in");
            if (!IsMember(site.ManagementServerId, site.UserIdentity, AdministratorRoleId.ToString()))
            {
                throw new NotAuthorizedMIPException("No permission for " + securityActionId);
            }
        }

        /// <summary>Members of a role that the action is permitted to on the item pass too.</summary>
        public static void CheckPermission(Item item, string securityActionId)
        {
            var site = VmsSite.Current ?? throw new NotAuthorizedMIPException("Not logged in");
            if (!site.IsPermitted(site.UserIdentity, item.FQID.ObjectId, securityActionId))
            {
                CheckPermission(item.FQID.Kind, securityActionId);
            }
        }

        public static void SetPermittedAction(string roleId, Item item, string securityActionId, bool permitted)
        {
            var site = VmsSite.Current ?? throw new NotAuthorizedMIPException("Not logged in");
            site.SetPermittedAction(roleId, item.FQID.ObjectId, securityActionId, permitted);
        }
    }
}
