// Stand-in for the VMS SDK (VideoOS.*), the host that is not served: only the members the project calls (grown for the body-worn service, 006).
namespace VideoOS.Platform.ConfigurationItems
{
    /// <summary>Hardware on a recording server with its device folders.</summary>
    public class Hardware : ConfigurationItemObject
    {
        public Hardware(ServerId serverId, string path)
            : base(path)
        {
        }

        public string Address => Value("Address");
        public string HardwareDriverPath => Value("HardwareDriverPath");
        public CameraFolder CameraFolder => new CameraFolder(Path + "/CameraFolder");
        public MicrophoneFolder MicrophoneFolder => new MicrophoneFolder(Path + "/MicrophoneFolder");
        public MetadataFolder MetadataFolder => new MetadataFolder(Path + "/MetadataFolder");
    }
}
