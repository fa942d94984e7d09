// Stand-in for the VMS SDK (VideoOS.*), the host that is not served: the driver framework, only the members the driver calls.
using System;
using System.Collections.Generic;
using System.Security;

namespace VideoOS.Platform.DriverFramework.Managers
{
    /// <summary>The driver's link to its hardware; the host connects it once per container.</summary>
    public abstract class ConnectionManager : ManagerBase
    {
        protected ConnectionManager(Container container) : base(container)
        {
        }

        public abstract void Connect(Uri uri, string userName, SecureString password, ICollection<HardwareSetting> hardwareSettings);

        public abstract void Close();

        public abstract bool IsConnected { get; }
    }
}
