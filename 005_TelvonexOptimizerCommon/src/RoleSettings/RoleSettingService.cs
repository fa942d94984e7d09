/*
 * Loads and stores the role-setting configuration through the persistence base class, under a
 * fixed GUID and the name RoleSetting, with debug logging off.
 */
using Telvonex.OptimizerCommon.Persistence;
using System;
using System.ComponentModel;

namespace Telvonex.OptimizerCommon.RoleSettings
{
    [Localizable(false)]
    public class RoleSettingService : MilestoneObjectStoreService<RoleSettingConfiguration>
    {
        public RoleSettingService() : base(new Guid("3A95F639-CAF2-4F77-936E-85D4F9D2C7AA"), false, "RoleSetting")
        {
            DebugLogging = false;
        }
    }
}
