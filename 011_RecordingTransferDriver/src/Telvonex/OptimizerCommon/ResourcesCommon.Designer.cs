namespace Telvonex.OptimizerCommon
{
    using System;

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("T4", "1.0.0.0")]
    internal class ResourcesCommon
    {
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Reflection.Assembly currentAssembly = global::System.Reflection.Assembly.GetExecutingAssembly();
                    resourceMan = new global::System.Resources.ResourceManager(
                        System.Linq.Enumerable.First( 
                            System.Linq.Enumerable.Where(currentAssembly.GetManifestResourceNames(), r => r.Contains("OptimizerCommon.ResourcesCommon"))).Replace(".resources", string.Empty), currentAssembly);
                }

                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Data
        /// sent by the NDS sensor eg. LICENSE_PLATE, VEHICLE_TYPE, TIMESTAMP, SPEED, LOCATION, NDS_ID, NDS_COORDINATES, WORLD_COORDINATES.
        /// </summary>
        public static string ActionNdsDescription {
            get {
                return ResourceManager.GetString("ActionNdsDescription", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Event server plug-ins.
        /// </summary>
        public static string ModuleTypeEventServerPlugin {
            get {
                return ResourceManager.GetString("ModuleTypeEventServerPlugin", resourceCulture);
            }
        }

        public static string VideoSearchItemHeaderText {
            get {
                return ResourceManager.GetString("VideoSearchItemHeaderText", resourceCulture);
            }
        }

        public static string End {
            get {
                return ResourceManager.GetString("End", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Dynamic camera operator controls.
        /// </summary>
        public static string RoleSettingDynamicCameraOperatorControls {
            get {
                return ResourceManager.GetString("RoleSettingDynamicCameraOperatorControls", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Radar target.
        /// </summary>
        public static string ActionElementNameRadar {
            get {
                return ResourceManager.GetString("ActionElementNameRadar", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Web page.
        /// </summary>
        public static string RoleSettingWebPage {
            get {
                return ResourceManager.GetString("RoleSettingWebPage", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Client plug-ins.
        /// </summary>
        public static string ModuleTypeClientPlugins {
            get {
                return ResourceManager.GetString("ModuleTypeClientPlugins", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Edit dewarping view home position.
        /// </summary>
        public static string RoleSettingEditDewarpingViewHomePosition {
            get {
                return ResourceManager.GetString("RoleSettingEditDewarpingViewHomePosition", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Red.
        /// </summary>
        public static string ColorRed {
            get {
                return ResourceManager.GetString("ColorRed", resourceCulture);
            }
        }

        public static string ClassTypeOther {
            get {
                return ResourceManager.GetString("ClassTypeOther", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to NDS sensor {0}.
        /// </summary>
        public static string ActionNdsName {
            get {
                return ResourceManager.GetString("ActionNdsName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Cancel.
        /// </summary>
        public static string Cancel {
            get {
                return ResourceManager.GetString("Cancel", resourceCulture);
            }
        }

        public static string ReportProducedByField {
            get {
                return ResourceManager.GetString("ReportProducedByField", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Car.
        /// </summary>
        public static string VehicleTypeCar {
            get {
                return ResourceManager.GetString("VehicleTypeCar", resourceCulture);
            }
        }

        public static string ReportTimeField {
            get {
                return ResourceManager.GetString("ReportTimeField", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Bodyworn extensions.
        /// </summary>
        public static string ModuleTypeBodyWornExtension {
            get {
                return ResourceManager.GetString("ModuleTypeBodyWornExtension", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to {0} {1}.
        /// </summary>
        public static string ActionRadarTemplate {
            get {
                return ResourceManager.GetString("ActionRadarTemplate", resourceCulture);
            }
        }

        public static string ReportNotesField {
            get {
                return ResourceManager.GetString("ReportNotesField", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Cancel.
        /// </summary>
        public static string CancelLabel {
            get {
                return ResourceManager.GetString("CancelLabel", resourceCulture);
            }
        }

        public static string ReportCreate {
            get {
                return ResourceManager.GetString("ReportCreate", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Bus.
        /// </summary>
        public static string VehicleTypeBus {
            get {
                return ResourceManager.GetString("VehicleTypeBus", resourceCulture);
            }
        }

        public static string ReportNumberOfItemsInReportField {
            get {
                return ResourceManager.GetString("ReportNumberOfItemsInReportField", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Gray.
        /// </summary>
        public static string ColorGray {
            get {
                return ResourceManager.GetString("ColorGray", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Next.
        /// </summary>
        public static string NextLabel {
            get {
                return ResourceManager.GetString("NextLabel", resourceCulture);
            }
        }

        public static string Start {
            get {
                return ResourceManager.GetString("Start", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Speaker {0}.
        /// </summary>
        public static string ActionOscName {
            get {
                return ResourceManager.GetString("ActionOscName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Yellow.
        /// </summary>
        public static string ColorYellow {
            get {
                return ResourceManager.GetString("ColorYellow", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Trigger speakers with configurable setup options.
        /// </summary>
        public static string ActionOscDescription {
            get {
                return ResourceManager.GetString("ActionOscDescription", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to {0} {1}.
        /// </summary>
        public static string ActionOscTemplate {
            get {
                return ResourceManager.GetString("ActionOscTemplate", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Animal.
        /// </summary>
        public static string ClassTypeAnimal {
            get {
                return ResourceManager.GetString("ClassTypeAnimal", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Done .
        /// </summary>
        public static string DoneLabel {
            get {
                return ResourceManager.GetString("DoneLabel", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Radar {0}.
        /// </summary>
        public static string ActionRadarName {
            get {
                return ResourceManager.GetString("ActionRadarName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Next .
        /// </summary>
        public static string ReportNext {
            get {
                return ResourceManager.GetString("ReportNext", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Beige.
        /// </summary>
        public static string ColorBeige {
            get {
                return ResourceManager.GetString("ColorBeige", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to {0} {1}.
        /// </summary>
        public static string ActionAudioClipTemplate {
            get {
                return ResourceManager.GetString("ActionAudioClipTemplate", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Start:.
        /// </summary>
        public static string RangeStartLabel {
            get {
                return ResourceManager.GetString("RangeStartLabel", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to NDS sensor.
        /// </summary>
        public static string ActionElementNameNds {
            get {
                return ResourceManager.GetString("ActionElementNameNds", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Video Search Report for Investigation.
        /// </summary>
        public static string SearchReportDefaultTitle {
            get {
                return ResourceManager.GetString("SearchReportDefaultTitle", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Apply.
        /// </summary>
        public static string Apply {
            get {
                return ResourceManager.GetString("Apply", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Vehicles matching license plates that is present in any of the selected lists will lead to action being triggered.
        /// </summary>
        public static string LpListTypeDescriptionBlock {
            get {
                return ResourceManager.GetString("LpListTypeDescriptionBlock", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Minimum step size:.
        /// </summary>
        public static string MinimumStepSizeLable {
            get {
                return ResourceManager.GetString("MinimumStepSizeLable", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to {0} {1} at timestamp {2}.
        /// </summary>
        public static string ActionNdsTemplate {
            get {
                return ResourceManager.GetString("ActionNdsTemplate", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Human.
        /// </summary>
        public static string ClassTypeHuman {
            get {
                return ResourceManager.GetString("ClassTypeHuman", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to End:.
        /// </summary>
        public static string RangeEndLabel {
            get {
                return ResourceManager.GetString("RangeEndLabel", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Trigger TELVONEX audio clips with configurable setup options.
        /// </summary>
        public static string ActionAudioClipDescription {
            get {
                return ResourceManager.GetString("ActionAudioClipDescription", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Motorcycle.
        /// </summary>
        public static string VehicleTypeMotorcycle {
            get {
                return ResourceManager.GetString("VehicleTypeMotorcycle", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to {0} {1}.
        /// </summary>
        public static string ActionCamDryTemplate {
            get {
                return ResourceManager.GetString("ActionCamDryTemplate", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to {0} {1}.
        /// </summary>
        public static string ActionAutofocusTemplate {
            get {
                return ResourceManager.GetString("ActionAutofocusTemplate", resourceCulture);
            }
        }

        public static string ReportCameraField {
            get {
                return ResourceManager.GetString("ReportCameraField", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Audio Clip {0}.
        /// </summary>
        public static string ActionAudioClipName {
            get {
                return ResourceManager.GetString("ActionAudioClipName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Siren {0}.
        /// </summary>
        public static string ActionSirenName {
            get {
                return ResourceManager.GetString("ActionSirenName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Search specific.
        /// </summary>
        public static string RoleSettingExtendedSearchFunctions {
            get {
                return ResourceManager.GetString("RoleSettingExtendedSearchFunctions", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Client management functions.
        /// </summary>
        public static string RoleSettingAccessManagementClientTools {
            get {
                return ResourceManager.GetString("RoleSettingAccessManagementClientTools", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to License Plate List saved.
        /// </summary>
        public static string FlashingMessageSaved {
            get {
                return ResourceManager.GetString("FlashingMessageSaved", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Bike.
        /// </summary>
        public static string VehicleTypeBike {
            get {
                return ResourceManager.GetString("VehicleTypeBike", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Toggle.
        /// </summary>
        public static string ActionElementNameToggle {
            get {
                return ResourceManager.GetString("ActionElementNameToggle", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Camera.
        /// </summary>
        public static string ActionElementNameCamera {
            get {
                return ResourceManager.GetString("ActionElementNameCamera", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Green.
        /// </summary>
        public static string ColorGreen {
            get {
                return ResourceManager.GetString("ColorGreen", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Access  visitor management.
        /// </summary>
        public static string RoleSettingAccessVisitorManagement {
            get {
                return ResourceManager.GetString("RoleSettingAccessVisitorManagement", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Unknown.
        /// </summary>
        public static string ColorUnknown {
            get {
                return ResourceManager.GetString("ColorUnknown", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Preset.
        /// </summary>
        public static string ActionElementNamePreset {
            get {
                return ResourceManager.GetString("ActionElementNamePreset", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Apply .
        /// </summary>
        public static string ApplyLabel {
            get {
                return ResourceManager.GetString("ApplyLabel", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to A problem occurred when loading bookmark data from the VMS server, please check log for more info..
        /// </summary>
        public static string ReportSearchItemLoadError {
            get {
                return ResourceManager.GetString("ReportSearchItemLoadError", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Blue.
        /// </summary>
        public static string ColorBlue {
            get {
                return ResourceManager.GetString("ColorBlue", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Truck.
        /// </summary>
        public static string VehicleTypeTruck {
            get {
                return ResourceManager.GetString("VehicleTypeTruck", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to {0} {1}.
        /// </summary>
        public static string ActionAutofocusName {
            get {
                return ResourceManager.GetString("ActionAutofocusName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Vehicle.
        /// </summary>
        public static string ClassTypeVehicle {
            get {
                return ResourceManager.GetString("ClassTypeVehicle", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Black.
        /// </summary>
        public static string ColorBlack {
            get {
                return ResourceManager.GetString("ColorBlack", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Vehicles matching license plates that is present in any of the selected lists will not lead to action being triggered.
        /// </summary>
        public static string LpListTypeDescriptionAllow {
            get {
                return ResourceManager.GetString("LpListTypeDescriptionAllow", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Trigger camera dry contact with configurable setup options.
        /// </summary>
        public static string ActionCamDryDescription {
            get {
                return ResourceManager.GetString("ActionCamDryDescription", resourceCulture);
            }
        }

        public static string ReportCreationTimeField {
            get {
                return ResourceManager.GetString("ReportCreationTimeField", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Zip archives.
        /// </summary>
        public static string ZipArchives {
            get {
                return ResourceManager.GetString("ZipArchives", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Trigger autofocus to be applied with configurable setup options.
        /// </summary>
        public static string ActionAutofocusDescription {
            get {
                return ResourceManager.GetString("ActionAutofocusDescription", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Edit.
        /// </summary>
        public static string RoleSettingEdit {
            get {
                return ResourceManager.GetString("RoleSettingEdit", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Vehicles matching license plates will not lead to action being triggered, regardless of the lists they are included in..
        /// </summary>
        public static string LpListTypeDescriptionNone {
            get {
                return ResourceManager.GetString("LpListTypeDescriptionNone", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Face.
        /// </summary>
        public static string ClassTypeFace {
            get {
                return ResourceManager.GetString("ClassTypeFace", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Control dewarping view.
        /// </summary>
        public static string RoleSettingControlDewarpingView {
            get {
                return ResourceManager.GetString("RoleSettingControlDewarpingView", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Access call history.
        /// </summary>
        public static string RoleSettingAccessCallHistory {
            get {
                return ResourceManager.GetString("RoleSettingAccessCallHistory", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Unknown.
        /// </summary>
        public static string VehicleTypeUnknown {
            get {
                return ResourceManager.GetString("VehicleTypeUnknown", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Vehicles matching license plates that is present in any of the selected lists will be further processed.
        /// </summary>
        public static string LpListTypeDescriptionCustom {
            get {
                return ResourceManager.GetString("LpListTypeDescriptionCustom", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Trigger radars with configurable setup options.
        /// </summary>
        public static string ActionRadarDescription {
            get {
                return ResourceManager.GetString("ActionRadarDescription", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Presets.
        /// </summary>
        public static string ActionElementNamePresets {
            get {
                return ResourceManager.GetString("ActionElementNamePresets", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Back.
        /// </summary>
        public static string BackLabel {
            get {
                return ResourceManager.GetString("BackLabel", resourceCulture);
            }
        }

        public static string RoleSettingEditLicensePlateList {
            get {
                return ResourceManager.GetString("RoleSettingEditLicensePlateList", resourceCulture);
            }
        }

        public static string RoleSettingWriteLicensePlateList {
            get {
                return ResourceManager.GetString("RoleSettingWriteLicensePlateList", resourceCulture);
            }
        }

        public static string RoleSettingReadLicensePlateList {
            get {
                return ResourceManager.GetString("RoleSettingReadLicensePlateList", resourceCulture);
            }
        }

        public static string RoleSettingSecurityLicensePlateList {
            get {
                return ResourceManager.GetString("RoleSettingSecurityLicensePlateList", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Cameras.
        /// </summary>
        public static string ActionElementNameCameras {
            get {
                return ResourceManager.GetString("ActionElementNameCameras", resourceCulture);
            }
        }

        public static string ReportCreatedByField {
            get {
                return ResourceManager.GetString("ReportCreatedByField", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Activate sirens with configurable setup options.
        /// </summary>
        public static string ActionSirenDescription {
            get {
                return ResourceManager.GetString("ActionSirenDescription", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Miscellaenous unknown plug-ins.
        /// </summary>
        public static string ModuleTypeUnknownPlugin {
            get {
                return ResourceManager.GetString("ModuleTypeUnknownPlugin", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to License plate.
        /// </summary>
        public static string ClassTypeLicensePlate {
            get {
                return ResourceManager.GetString("ClassTypeLicensePlate", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Manage access control.
        /// </summary>
        public static string RoleSettingManageSecurity {
            get {
                return ResourceManager.GetString("RoleSettingManageSecurity", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Ptz operator controls.
        /// </summary>
        public static string RoleSettingPtzOperatorControls {
            get {
                return ResourceManager.GetString("RoleSettingPtzOperatorControls", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Speaker operator controls.
        /// </summary>
        public static string RoleSettingSpeakerOperatorControl {
            get {
                return ResourceManager.GetString("RoleSettingSpeakerOperatorControl", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Metadata processor.
        /// </summary>
        public static string ModuleTypeMetadataProcessor {
            get {
                return ResourceManager.GetString("ModuleTypeMetadataProcessor", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to I/O {0}.
        /// </summary>
        public static string ActionCamDryName {
            get {
                return ResourceManager.GetString("ActionCamDryName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Bicycle.
        /// </summary>
        public static string VehicleTypeBicycle {
            get {
                return ResourceManager.GetString("VehicleTypeBicycle", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to {0} {1}.
        /// </summary>
        public static string ActionSirenTemplate {
            get {
                return ResourceManager.GetString("ActionSirenTemplate", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to None.
        /// </summary>
        public static string ClassTypeNone {
            get {
                return ResourceManager.GetString("ClassTypeNone", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Remote focus.
        /// </summary>
        public static string RoleSettingRemoteFocus {
            get {
                return ResourceManager.GetString("RoleSettingRemoteFocus", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Temperature operator control.
        /// </summary>
        public static string RoleSettingTemperatureOperatorControl {
            get {
                return ResourceManager.GetString("RoleSettingTemperatureOperatorControl", resourceCulture);
            }
        }

        public static string ReportFileRootName {
            get {
                return ResourceManager.GetString("ReportFileRootName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to White.
        /// </summary>
        public static string ColorWhite {
            get {
                return ResourceManager.GetString("ColorWhite", resourceCulture);
            }
        }
    }
}
