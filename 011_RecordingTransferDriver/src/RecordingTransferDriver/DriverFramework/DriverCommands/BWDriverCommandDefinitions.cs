/*
 * Declares the two callbacks that the live-session and live-metadata driver commands hand a device
 * id and their parameter string to.
 */
namespace RecordingTransferDriver.DriverFramework.DriverCommands
{
    public interface IDriverLiveSessionManager
    {
        void ExecuteLiveSessionCommand(string deviceId, string liveSessionDefinitionString);
    }

    public interface IDriverLiveMetadataManager
    {
        void ExecuteLiveMetadataCommand(string deviceId, string liveSessionDefinitionString);
    }
}
