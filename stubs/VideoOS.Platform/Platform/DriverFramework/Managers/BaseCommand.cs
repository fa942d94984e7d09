// Stand-in for the VMS SDK (VideoOS.*), the host that is not served: the driver framework, only the members the driver calls.
namespace VideoOS.Platform.DriverFramework.Managers
{
    /// <summary>A driver command: the host hands it a device id and the command's text parameter.</summary>
    public abstract class BaseCommand
    {
        public abstract string Execute(string deviceId, string parameter);
    }
}
