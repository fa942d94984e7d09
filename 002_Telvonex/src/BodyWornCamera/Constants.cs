/*
 * Holds the extension's fixed values: product and driver identity strings, name templates, GUID
 * identifiers for playback and live-stream events, limits, and the folder and file paths under a
 * shared data directory. Static readonly fields are set once when the type is first used.
 * Expression-bodied properties rebuild their value on every access.
 */
using System;
using System.Collections.Generic;

namespace Telvonex.BodyWornCamera
{
    public class Constants
    {
        public static readonly string ProductName = "TELVONEX Optimizer Body Worn Extension";
        /// <summary>
        /// Static field initializers run in textual order. This field and DriverDefaultPassword get
        /// their source values only because those fields are declared above them.
        /// </summary>
        public static readonly string SelfSignedCertName = ProductName;
        /// <summary>
        /// These are format templates. {0}, and {1} in the camera form, are filled in by a format
        /// call.
        /// </summary>
        public static readonly string DefaultHardwareNameUser = "{0} (Body worn user camera)";
        public static readonly string DefaultHardwareNameCamera = "{0} ({1})";
        public static readonly string DriverId = "dcdfdbb4-bf4a-48d9-b6c9-4a7f20703236";
        public static readonly string DriverFirmwareVersion = "1.1";
        public static readonly string DefaultDriverUserCameraGroupName = "Body worn user cameras";
        public static readonly string DefaultDriverCameraGroupName = "Body worn cameras";
        public static readonly string DriverDefaultUser = "root";
        public static readonly string DriverDefaultPasswordPrefix = "BodyWorn_";
        /// <summary>
        /// Built from the prefix and the firmware version, so changing DriverFirmwareVersion
        /// changes this value too.
        /// </summary>
        public static readonly string DriverDefaultPassword = $"{DriverDefaultPasswordPrefix}{DriverFirmwareVersion}";
        public static readonly Guid AudioPlayback = new Guid("62661717-f067-4a77-ab70-11a57fdd699d");
        public static readonly Guid VideoPlayback = new Guid("d3d4c472-41e7-4d85-8037-e80a6c468449");
        public static readonly Guid MetadataPlayback = new Guid("4ed28d6f-019a-4791-b75b-07ccda963f20");
        public static readonly Guid LiveStreamStarted = new Guid("976ACCE7-4148-4285-A897-F052057761A9");
        public static readonly Guid LiveStreamStartedEventNameReferenceId = new Guid("F9481940-3EAB-4FBB-A5DB-38BF9DDFBFFC");
        public static readonly Guid LiveStreamStopped = new Guid("1907026C-012B-49EF-BBB8-492DCFFB1A5D");
        public static readonly Guid LiveStreamStoppedEventNameReferenceId = new Guid("3E3F5FC3-9FC6-4A51-A771-6FD9ED9FD370");
        public static readonly int PublicPort = 55771;
        public static readonly long MinFreeSystemDiskSpace = 1073741824L; // 1 GiB
        /// <summary>
        /// 365 times 10 gives 3650 days, with no allowance for leap days.
        /// </summary>
        public static readonly TimeSpan MaxRecordingAge = TimeSpan.FromDays(365 * 10);

        public static string ServiceName => "TELVONEX Optimizer Body Worn Extension";

        /// <summary>
        /// Each access returns a new list, so a caller that changes it cannot affect later readers.
        /// </summary>
        public static List<string> RecServiceNameList => new List<string> { "Milestone XProtect Recording Server", "Siemens Siveillance VMS Recording Server" };

        /// <summary>
        /// The common application data folder, then a fixed vendor folder, then ServiceName. Every
        /// path below is built on this one.
        /// </summary>
        public static string ApplicationDataDirectory => Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Telvonex Communications\" + ServiceName;
        public static string RecordingDataDirectory => ApplicationDataDirectory + @"\Recordings";
        public static string MediaData => ApplicationDataDirectory + @"\MediaData";
        public static string UserDataFile => ApplicationDataDirectory + @"\userdata.xml";
        public static string DeviceDataFile => ApplicationDataDirectory + @"\devicedata.xml";

        public static string SettingsFile => ApplicationDataDirectory + @"\settings.xml";


        public static string BodyWornApiPath => "v1.0/Bodyworn";
        public static string BodyWornApiAuthPath => "auth/v1.0";

        public static string ContainerMetadataFileSuffix => "ContainerMetadata.dat";

        public static string RecordingFolderPrefix => "TelvonexRecording_";
    }
}
