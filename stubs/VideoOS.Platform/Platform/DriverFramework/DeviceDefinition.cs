// Stand-in for the VMS SDK (VideoOS.*), the host that is not served: the driver framework, only the members the driver calls.
using System;

namespace VideoOS.Platform.DriverFramework
{
    /// <summary>One device (camera, microphone, metadata) that a driver's hardware offers.</summary>
    public class DeviceDefinition
    {
        public DeviceDefinition(Guid deviceId, string displayName, DeviceType deviceType, string codec)
        {
            DeviceId = deviceId;
            DisplayName = displayName;
            DeviceType = deviceType;
            Codec = codec;
        }

        public Guid DeviceId { get; }

        public string DisplayName { get; }

        public DeviceType DeviceType { get; }

        /// <summary>The stream's codec, as the driver names it.</summary>
        public string Codec { get; }

        /// <summary>The host may pull recordings from the device (remote retrieval).</summary>
        public bool SupportsRemoteRetrieval { get; set; }
    }
}
