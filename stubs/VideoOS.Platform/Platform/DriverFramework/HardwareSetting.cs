// Stand-in for the VMS SDK (VideoOS.*), the host that is not served: the driver framework, only the members the driver calls.
namespace VideoOS.Platform.DriverFramework
{
    /// <summary>A hardware setting the host stores for the hardware and hands to the driver on connect.</summary>
    public class HardwareSetting
    {
        public HardwareSetting(string key, string value)
        {
            Key = key;
            Value = value;
        }

        public string Key { get; }

        public string Value { get; }
    }
}
