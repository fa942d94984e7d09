// Stand-in for the VMS SDK (VideoOS.*), the host that is not served: the driver framework, only the members the driver calls.
namespace VideoOS.Platform.DriverFramework.Managers
{
    public enum MoveCriteria
    {
        Exact,
        Before,
        After
    }
}
