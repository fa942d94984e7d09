// Stand-in for the VMS SDK (VideoOS.*), the host that is not served: the driver framework, only the members the driver calls.
namespace VideoOS.Platform.DriverFramework.Data
{
    public class PlaybackFrame
    {
        public byte[] Data { get; set; }

        public BaseDataHeader Header { get; set; }

        public bool AnyMotion { get; set; }
    }
}
