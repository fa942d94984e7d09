// Stand-in for the VMS SDK (VideoOS.*), the host that is not served: the driver framework, only the members the driver calls.
using System.Collections.Generic;

namespace VideoOS.Platform.DriverFramework.Managers
{
    /// <summary>Tells the host which devices the hardware offers.</summary>
    public abstract class ConfigurationManager : ManagerBase
    {
        protected ConfigurationManager(Container container) : base(container)
        {
        }

        protected abstract ICollection<DeviceDefinition> BuildDevices();

        /// <summary>The host's call.</summary>
        public ICollection<DeviceDefinition> GetDevices()
        {
            return BuildDevices();
        }
    }
}
