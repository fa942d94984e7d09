/*
 * Carries what the VMS configuration holds about one device: identity, type, ports, credentials,
 * folder placement, security options, opaque user data and an optional camera FQID. Every property
 * is get-only and set once in the constructor. So details loaded later through
 * DetailsRequestCallback must come back as the Device the delegate returns, because this instance
 * cannot be updated.
 */
using System;
using System.Collections.Generic;
using Telvonex.OptimizerCommon.Network;
using VideoOS.Platform;

namespace Telvonex.OptimizerCommon.Util
{
    public delegate Device DeviceDetailsEventHandler(object sender, EventArgs e);

    /// <summary>
    /// Generic is 0, so default(DeviceType) is Generic.
    /// </summary>
    public enum DeviceType
    {
        Generic,
        Radar,
        Speaker,
        Camera,
        Output
    }

    /// <summary>
    /// A device found in the VMS configuration, with what is known to connect to it. A device found
    /// without its details carries the callback that loads them.
    /// </summary>
    public class Device
    {
        /// <summary>
        /// Only the last two parameters are optional, defaulting to false and null. Every argument
        /// except relatedFolders is stored exactly as given.
        /// </summary>
        public Device(string name, string id, DeviceType deviceType, string host, string address, string model,
                      string firmwareVersion, string serialNumber, string userName, string password, int httpPort,
                      int httpsPort, Folder parentFolder, List<FolderData> relatedFolders, SecurityOptions? securityOptions,
                      object userData, DeviceDetailsEventHandler detailsRequestCallback, bool deviceDetailsLoaded = false,
                      FQID cameraFqid = null)
        {
            Name = name;
            Id = id;
            DeviceType = deviceType;
            Host = host;
            Address = address;
            Model = model;
            FirmwareVersion = firmwareVersion;
            SerialNumber = serialNumber;
            UserName = userName;
            Password = password;
            HttpPort = httpPort;
            HttpsPort = httpsPort;
            ParentFolder = parentFolder;
            // A null list becomes a new empty one, so RelatedFolders is never null and can be
            // enumerated without a check.
            RelatedFolders = relatedFolders ?? new List<FolderData>();
            SecurityOptions = securityOptions;
            UserData = userData;
            DetailsRequestCallback = detailsRequestCallback;
            DeviceDetailsLoaded = deviceDetailsLoaded;
            // Null unless the caller supplies it.
            CameraFqid = cameraFqid;
        }

        public string Name { get; }
        public string Id { get; }
        public DeviceType DeviceType { get; }
        public string Host { get; }
        public string Address { get; }
        public string Model { get; }
        public string FirmwareVersion { get; }
        public string SerialNumber { get; }
        public string UserName { get; }
        public string Password { get; }
        public int HttpPort { get; }
        public int HttpsPort { get; }
        public Folder ParentFolder { get; }
        public List<FolderData> RelatedFolders { get; }
        /// <summary>
        /// Nullable, so null means no options were given.
        /// </summary>
        public SecurityOptions? SecurityOptions { get; }
        public object UserData { get; }
        public DeviceDetailsEventHandler DetailsRequestCallback { get; }
        public bool DeviceDetailsLoaded { get; }
        public FQID CameraFqid { get; }
    }
}
