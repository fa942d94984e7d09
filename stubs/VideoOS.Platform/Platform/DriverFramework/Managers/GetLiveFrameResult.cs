// Stand-in for the VMS SDK (VideoOS.*), the host that is not served: the driver framework, only the members the driver calls.
using VideoOS.Platform.DriverFramework.Data;

namespace VideoOS.Platform.DriverFramework.Managers
{
    public class GetLiveFrameResult
    {
        public GetLiveFrameResult(StreamLiveStatus status, BaseDataHeader header, byte[] data)
        {
            Status = status;
            Header = header;
            Data = data;
        }

        public StreamLiveStatus Status { get; }

        public BaseDataHeader Header { get; }

        public byte[] Data { get; }
    }
}
