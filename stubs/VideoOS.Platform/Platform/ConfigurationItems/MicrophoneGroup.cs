// Stand-in for the VMS SDK (VideoOS.*), the host that is not served: only the members the project calls (grown for the body-worn service, 006).
namespace VideoOS.Platform.ConfigurationItems
{
    public class MicrophoneGroup : DeviceGroup
    {
        public MicrophoneGroup(ServerId serverId, string path)
            : base(path)
        {
        }

        public MicrophoneFolder MicrophoneFolder => new MicrophoneFolder(Path);
    }
}
