namespace Telvonex.BodyWornCameraManager.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Telvonex.BodyWornCameraManager.Properties.Resources", typeof(Resources).Assembly);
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
        
        internal static System.Drawing.Bitmap Admin {
            get {
                object obj = ResourceManager.GetObject("Admin", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap Help_16x16 {
            get {
                object obj = ResourceManager.GetObject("Help_16x16", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap Info_16x16 {
            get {
                object obj = ResourceManager.GetObject("Info_16x16", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap ServiceError {
            get {
                object obj = ResourceManager.GetObject("ServiceError", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap ServiceErrorTransferring {
            get {
                object obj = ResourceManager.GetObject("ServiceErrorTransferring", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap ServiceInitializing {
            get {
                object obj = ResourceManager.GetObject("ServiceInitializing", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap ServiceRunning {
            get {
                object obj = ResourceManager.GetObject("ServiceRunning", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap ServiceStopped {
            get {
                object obj = ResourceManager.GetObject("ServiceStopped", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap ServiceTransferring {
            get {
                object obj = ResourceManager.GetObject("ServiceTransferring", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap Settings_16x16 {
            get {
                object obj = ResourceManager.GetObject("Settings_16x16", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0} is already running.
        /// </summary>
        internal static string ApplicationAlreadyRunning {
            get {
                return ResourceManager.GetString("ApplicationAlreadyRunning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The service is not connected. Open the connection setup to connect it to the VMS.
        /// </summary>
        internal static string BalloonTipConnectionSetup {
            get {
                return ResourceManager.GetString("BalloonTipConnectionSetup", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The service reported an error: {0}
        /// </summary>
        internal static string BalloonTipServiceError {
            get {
                return ResourceManager.GetString("BalloonTipServiceError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0}: no connection
        /// </summary>
        internal static string TooltipCommunicationErrors {
            get {
                return ResourceManager.GetString("TooltipCommunicationErrors", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0}: errors
        /// </summary>
        internal static string TooltipServiceErrors {
            get {
                return ResourceManager.GetString("TooltipServiceErrors", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0}: initializing...
        /// </summary>
        internal static string TooltipServiceInitializing {
            get {
                return ResourceManager.GetString("TooltipServiceInitializing", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0}: setup needed
        /// </summary>
        internal static string TooltipServiceNotReady {
            get {
                return ResourceManager.GetString("TooltipServiceNotReady", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0}: not running
        /// </summary>
        internal static string TooltipServiceNotRunning {
            get {
                return ResourceManager.GetString("TooltipServiceNotRunning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0}: restarting...
        /// </summary>
        internal static string TooltipServiceRestarting {
            get {
                return ResourceManager.GetString("TooltipServiceRestarting", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0}: running
        /// </summary>
        internal static string TooltipServiceRunning {
            get {
                return ResourceManager.GetString("TooltipServiceRunning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0}: starting...
        /// </summary>
        internal static string TooltipServiceStarting {
            get {
                return ResourceManager.GetString("TooltipServiceStarting", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0}: stopping...
        /// </summary>
        internal static string TooltipServiceStopping {
            get {
                return ResourceManager.GetString("TooltipServiceStopping", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0}: transferring
        /// </summary>
        internal static string TooltipServiceTransferring {
            get {
                return ResourceManager.GetString("TooltipServiceTransferring", resourceCulture);
            }
        }
    }
}
