// Stand-in for the VMS SDK (VideoOS.*), the host that is not served: only the members the project calls.
namespace VideoOS.Platform.Data
{
    /// <summary>Video codec numbers as the host reads them from VideoHeader.CodecType.</summary>
    public enum CodecTypeEnum
    {
        MJPEG = 1,
        H264 = 10
    }
}
