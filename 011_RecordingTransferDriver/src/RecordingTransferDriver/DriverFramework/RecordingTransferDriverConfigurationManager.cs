/*
 * Declares the hardware's devices to the driver framework. BuildDevices returns three definitions
 * keyed by the same Constants ids that PlaybackData compares device ids against to choose video,
 * audio or metadata.
 */
using System.Collections.Generic;
using Telvonex.BodyWornCamera;
using VideoOS.Platform.DriverFramework;
using VideoOS.Platform.DriverFramework.Managers;

namespace RecordingTransferDriver.DriverFramework
{
    /// <summary>The hardware's devices: one camera (H.264), one microphone (AAC), one metadata device, each live and retrievable.</summary>
    public class RecordingTransferDriverConfigurationManager : ConfigurationManager
    {
        public RecordingTransferDriverConfigurationManager(Container container) : base(container)
        {
        }

        protected override ICollection<DeviceDefinition> BuildDevices()
        {
            // Each id here is matched in PlaybackData to pick the playback's media type. Changing
            // an id here without changing it there leaves that playback with no media type.
            return new List<DeviceDefinition>
            {
                new DeviceDefinition(Constants.VideoPlayback, "Camera", DeviceType.Camera, "H264") { SupportsRemoteRetrieval = true },
                new DeviceDefinition(Constants.AudioPlayback, "Microphone", DeviceType.Microphone, "AAC") { SupportsRemoteRetrieval = true },
                new DeviceDefinition(Constants.MetadataPlayback, "Metadata", DeviceType.Metadata, "Metadata") { SupportsRemoteRetrieval = true }
            };
        }
    }
}
