// Stand-in for the VMS SDK (VideoOS.*), the host that is not served: the driver framework, only the members the driver calls.
namespace VideoOS.Platform.DriverFramework.Managers
{
    /// <summary>What every manager of a container shares: the container it belongs to.</summary>
    public abstract class ManagerBase
    {
        protected ManagerBase(Container container)
        {
            Container = container;
        }

        public Container Container { get; }
    }
}
