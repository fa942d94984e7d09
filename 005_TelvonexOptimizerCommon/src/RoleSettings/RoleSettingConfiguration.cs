/*
 * Data contract for the role-setting record; EnableRoleSettings decides whether non-permanent
 * features need a permission check.
 */
using System.Runtime.Serialization;
using VideoOS.Platform;

namespace Telvonex.OptimizerCommon.RoleSettings
{
    [DataContract]
    public class RoleSettingConfiguration
    {
        [DataMember]
        public bool EnableRoleSettings { get; set; }

        [DataMember]
        public bool WriteTest { get; set; }
    }
}
