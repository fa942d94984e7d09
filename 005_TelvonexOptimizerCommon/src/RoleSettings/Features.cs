using System.Collections.Generic;
using System.ComponentModel;
using Telvonex.OptimizerCommon.Properties;

namespace Telvonex.OptimizerCommon.RoleSettings
{
    /// <summary>
    /// Real source of the security settings is based on the Id's below and getting the correct
    /// labes for them. The visual roles and custom tabs in Role Settings depend on those roles on the device. So
    /// if the Id's change for some reason there must be a upgrade for Role settings to migrate from the old id,
    /// to the new Id. Here is details about the XProtect behind the scenes:
    /// https://doc.developer.milestonesys.com/html/index.html?base=securityfeaturefilter.html&tree=tree_root.html
    /// </summary>
    [Localizable(false)]
    public class Features
    {
        public static readonly Feature OperatorControlsDynamicFeatures =
            new Feature("OPE_DYNAMIC", Resources.RoleSettingDynamicCameraOperatorControls, false);

        public static readonly Feature OperatorControlsRemoteFocus =
            new Feature("OPE_REM_FOCUS", Resources.RoleSettingRemoteFocus, false);

        public static readonly Feature OperatorControlsPtzCtrlFeatures =
            new Feature("OPE_PTZ_CTRL_FEATURES", Resources.RoleSettingPtzOperatorControls, false);

        public static readonly Feature OperatorControlsTemperatureMeasurement =
            new Feature("OPE_TEMP_MEASURE", Resources.RoleSettingTemperatureOperatorControl, false);

        public static readonly Feature OperatorControlsSpeakerControls =
            new Feature("OPE_SPEAKER_CTRL", Resources.RoleSettingSpeakerOperatorControl, false);

        public static readonly Feature VisitorManagement =
            new Feature("VMA_GENERAL", Resources.RoleSettingAccessVisitorManagement, false);

        public static readonly Feature VisitorManagementCallHistory =
            new Feature("VMA_CALL_HIST", Resources.RoleSettingAccessCallHistory, false);

        public static readonly Feature SearchFeatures =
            new Feature("SEA_GENERAL", Resources.RoleSettingExtendedSearchFunctions, false);

        public static readonly Feature InsightsDashboard =
            new Feature("SEA_INSIGHTS", Resources.RoleSettingAccessInsights, false);

        public static readonly Feature DewarpingControl =
            new Feature("DEW_CTRL_PTZ", Resources.RoleSettingControlDewarpingView, false);

        public static readonly Feature DewarpingEditHomePosition =
            new Feature("DEW_EDIT_HOME", Resources.RoleSettingEditDewarpingViewHomePosition, false);

        public static readonly Feature WebViewView =
            new Feature("WEB_VIEW", Resources.RoleSettingWebPage, false);

        public static readonly Feature EditMineNoSecurity =
            new Feature("GENERIC_WRITE", Resources.RoleSettingEdit, true);

        public static readonly Feature AccessMineNoSecurity =
            new Feature("GENERIC_READ", Resources.RoleSettingAccessManagementClientTools, true);

        public static readonly Feature ManageMineNoSecurity =
            new Feature("ADMIN_SECURITY", Resources.RoleSettingManageSecurity, true);

        public static List<Feature> GetFeatures()
        {
            return new List<Feature>()
            {
                OperatorControlsDynamicFeatures,
                OperatorControlsRemoteFocus,
                OperatorControlsPtzCtrlFeatures,
                OperatorControlsTemperatureMeasurement,
                OperatorControlsSpeakerControls,
                VisitorManagement,
                VisitorManagementCallHistory,
                SearchFeatures,
                DewarpingControl,
                DewarpingEditHomePosition,
                WebViewView,
                InsightsDashboard
            };
        }

        public static List<Feature> GetPermanentFeatures()
        {
            // Access is granted to Everyone in Milestone XProtect.
            return new List<Feature>()
            {
                EditMineNoSecurity,
                AccessMineNoSecurity,
                ManageMineNoSecurity,
            };
        }
    }
}
