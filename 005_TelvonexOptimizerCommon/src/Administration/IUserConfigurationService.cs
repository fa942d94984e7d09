/*
 * Declares role queries and changes. These cover the current user's roles and membership checks,
 * listing, finding and creating roles, and allowing, denying or checking a named permission within
 * a security namespace on a role.
 */
using System.Collections.Generic;
using VideoOS.ConfigurationAPI;

namespace Telvonex.OptimizerCommon.Administration
{
    public interface IUserConfigurationService
    {
        bool IsSupported { get; }

        bool IsAdmin();

        IEnumerable<ConfigurationItem> GetMyRoles();

        bool IsMemberOfAdminRole();

        bool IsMemberOfRole(string roleName);

        ConfigurationItem GetRole(string roleName);

        ConfigurationItem CreateRole(string roleName, string description);

        void SetPermission(ConfigurationItem role, string securityNamespace, string name, bool allow);

        bool HasPermission(ConfigurationItem role, string securityNamespace, string name);

        IList<ConfigurationItem> GetAllRoles();
    }
}
