namespace Telvonex.BodyWornCameraService.Properties {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if ((resourceMan == null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Telvonex.BodyWornCameraService.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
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
        
        internal static string BookmarkFieldActivationMethod {
            get {
                return ResourceManager.GetString("BookmarkFieldActivationMethod", resourceCulture);
            }
        }
        
        internal static string BookmarkFieldCamera {
            get {
                return ResourceManager.GetString("BookmarkFieldCamera", resourceCulture);
            }
        }
        
        internal static string BookmarkFieldCategory {
            get {
                return ResourceManager.GetString("BookmarkFieldCategory", resourceCulture);
            }
        }
        
        internal static string BookmarkFieldLocationAtEnd {
            get {
                return ResourceManager.GetString("BookmarkFieldLocationAtEnd", resourceCulture);
            }
        }
        
        internal static string BookmarkFieldLocationAtStart {
            get {
                return ResourceManager.GetString("BookmarkFieldLocationAtStart", resourceCulture);
            }
        }
        
        internal static string BookmarkFieldNotes {
            get {
                return ResourceManager.GetString("BookmarkFieldNotes", resourceCulture);
            }
        }
        
        internal static string BookmarkFieldTags {
            get {
                return ResourceManager.GetString("BookmarkFieldTags", resourceCulture);
            }
        }
        
        internal static string BookmarkFieldUser {
            get {
                return ResourceManager.GetString("BookmarkFieldUser", resourceCulture);
            }
        }
        
        internal static string ClockSyncError {
            get {
                return ResourceManager.GetString("ClockSyncError", resourceCulture);
            }
        }
        
        internal static string ClockSyncErrorCaption {
            get {
                return ResourceManager.GetString("ClockSyncErrorCaption", resourceCulture);
            }
        }
        
        internal static string CorruptRecordingError {
            get {
                return ResourceManager.GetString("CorruptRecordingError", resourceCulture);
            }
        }
        
        internal static string CorruptRecordingErrorCaption {
            get {
                return ResourceManager.GetString("CorruptRecordingErrorCaption", resourceCulture);
            }
        }
        
        internal static string CorruptRecordingErrorMsg {
            get {
                return ResourceManager.GetString("CorruptRecordingErrorMsg", resourceCulture);
            }
        }
        
        internal static string CorruptRecordingOffloaded {
            get {
                return ResourceManager.GetString("CorruptRecordingOffloaded", resourceCulture);
            }
        }
        
        internal static string CorruptRecordingOffloadedMessage {
            get {
                return ResourceManager.GetString("CorruptRecordingOffloadedMessage", resourceCulture);
            }
        }
        
        internal static string DeviceError {
            get {
                return ResourceManager.GetString("DeviceError", resourceCulture);
            }
        }
        
        internal static string DeviceErrorCaption {
            get {
                return ResourceManager.GetString("DeviceErrorCaption", resourceCulture);
            }
        }
        
        internal static string DeviceNotFoundError {
            get {
                return ResourceManager.GetString("DeviceNotFoundError", resourceCulture);
            }
        }
        
        internal static string LiveConnectionError {
            get {
                return ResourceManager.GetString("LiveConnectionError", resourceCulture);
            }
        }
        
        internal static string LiveConnectionErrorCaption {
            get {
                return ResourceManager.GetString("LiveConnectionErrorCaption", resourceCulture);
            }
        }
        
        internal static string LowDiskSpaceError {
            get {
                return ResourceManager.GetString("LowDiskSpaceError", resourceCulture);
            }
        }
        
        internal static string LowDiskSpaceErrorCaption {
            get {
                return ResourceManager.GetString("LowDiskSpaceErrorCaption", resourceCulture);
            }
        }
        
        internal static string SwiftHttpAccessDenied {
            get {
                return ResourceManager.GetString("SwiftHttpAccessDenied", resourceCulture);
            }
        }
        
        internal static string SwiftHttpError {
            get {
                return ResourceManager.GetString("SwiftHttpError", resourceCulture);
            }
        }
        
        internal static string SwiftHttpErrorCaption {
            get {
                return ResourceManager.GetString("SwiftHttpErrorCaption", resourceCulture);
            }
        }
        
        internal static string SwiftHttpPortBlockError {
            get {
                return ResourceManager.GetString("SwiftHttpPortBlockError", resourceCulture);
            }
        }
        
        internal static string TransferError {
            get {
                return ResourceManager.GetString("TransferError", resourceCulture);
            }
        }
        
        internal static string TransferErrorCaption {
            get {
                return ResourceManager.GetString("TransferErrorCaption", resourceCulture);
            }
        }
        
        internal static string UnsupportedVmsVersion {
            get {
                return ResourceManager.GetString("UnsupportedVmsVersion", resourceCulture);
            }
        }
        
        internal static string UnsupportedVmsVersionCaption {
            get {
                return ResourceManager.GetString("UnsupportedVmsVersionCaption", resourceCulture);
            }
        }
        
        internal static string VmsErrorCaption {
            get {
                return ResourceManager.GetString("VmsErrorCaption", resourceCulture);
            }
        }
        
        internal static string VmsManagementServerOffline {
            get {
                return ResourceManager.GetString("VmsManagementServerOffline", resourceCulture);
            }
        }
        
        internal static string VmsRecordingServerOffline {
            get {
                return ResourceManager.GetString("VmsRecordingServerOffline", resourceCulture);
            }
        }
    }
}
