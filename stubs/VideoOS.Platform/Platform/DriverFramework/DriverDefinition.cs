// Stand-in for the VMS SDK (VideoOS.*), the host that is not served: the driver framework, only the members the driver calls.
using System;
using System.Collections.Generic;
using System.Security;

namespace VideoOS.Platform.DriverFramework
{
    /// <summary>
    /// The class the host loads first from a driver assembly. The host asks it for the driver's
    /// identity and creates one container per hardware address, then connects it.
    /// </summary>
    public abstract class DriverDefinition
    {
        protected abstract Container CreateContainer(Uri uri, string userName, SecureString password, ICollection<HardwareSetting> hardwareSettings);

        protected abstract DriverInfo CreateDriverInfo();

        /// <summary>The host's call: the driver's identity.</summary>
        public DriverInfo GetDriverInfo()
        {
            return CreateDriverInfo();
        }

        /// <summary>The host's call: a container for the hardware at <paramref name="uri"/>, connected.</summary>
        public Container Connect(Uri uri, string userName, SecureString password, ICollection<HardwareSetting> hardwareSettings)
        {
            var container = CreateContainer(uri, userName, password, hardwareSettings);
            container.ConnectionManager.Connect(uri, userName, password, hardwareSettings);
            return container;
        }
    }
}
