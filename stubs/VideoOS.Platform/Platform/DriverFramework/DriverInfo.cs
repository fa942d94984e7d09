// Stand-in for the VMS SDK (VideoOS.*), the host that is not served: the driver framework, only the members the driver calls.
using System;

namespace VideoOS.Platform.DriverFramework
{
    /// <summary>What a driver tells the host about itself.</summary>
    public class DriverInfo
    {
        public DriverInfo(Guid driverId, string name, string groupName, string version)
        {
            DriverId = driverId;
            Name = name;
            GroupName = groupName;
            Version = version;
        }

        public Guid DriverId { get; }

        public string Name { get; }

        public string GroupName { get; }

        public string Version { get; }
    }
}
