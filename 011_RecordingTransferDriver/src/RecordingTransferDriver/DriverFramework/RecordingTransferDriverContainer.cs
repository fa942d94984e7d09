using RecordingTransferDriver.DriverFramework.DriverCommands;
using VideoOS.Platform.DriverFramework;

namespace RecordingTransferDriver.DriverFramework
{
    /// <summary>
    /// The driver for one hardware (one body-worn source): live streams, playback of the source's
    /// recordings, and the two driver commands that start live sessions and feed live metadata.
    /// </summary>
    public class RecordingTransferDriverContainer : Container
    {
        public RecordingTransferDriverContainer(DriverDefinition definition) : base(definition)
        {
            ConnectionManager = new RecordingTransferDriverConnectionManager(this);
            ConfigurationManager = new RecordingTransferDriverConfigurationManager(this);
            var streamManager = new LiveSessionEnabledStreamManager(this);
            StreamManager = streamManager;
            PlaybackManager = new RecordingTransferDriverPlaybackManager(this);
            CommandManager.RegisterCommand(LiveSessionCommandDefinition.Id, new LiveSessionCommandDefinition(streamManager));
            CommandManager.RegisterCommand(LiveMetadataCommandDefinition.Id, new LiveMetadataCommandDefinition(streamManager));
        }

        public new RecordingTransferDriverConnectionManager ConnectionManager
        {
            get { return base.ConnectionManager as RecordingTransferDriverConnectionManager; }
            private set { base.ConnectionManager = value; }
        }
    }
}
