// Stand-in for the VMS SDK (VideoOS.*), the host that is not served: the driver framework, only the members the driver calls.
namespace VideoOS.Platform.DriverFramework.Data
{
    /// <summary>What every frame header holds: its number in the stream and the data's length.</summary>
    public abstract class BaseDataHeader
    {
        public int SequenceNumber { get; set; }

        public ulong Length { get; set; }
    }
}
