/*
 * Lists security actions, optionally only the permanent ones, and tells whether a feature is
 * enabled.
 */
using System.Collections.Generic;
using VideoOS.Platform.Admin;

namespace Telvonex.OptimizerCommon.RoleSettings
{
    public interface IRolePermissionService
    {
        List<SecurityAction> GetSecurityActions(bool onlyPermanentActions);
        bool IsFeatureEnabled(Feature feature);
    }
}
