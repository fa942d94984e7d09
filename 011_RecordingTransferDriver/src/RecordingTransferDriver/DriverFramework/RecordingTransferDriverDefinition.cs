using System;
using System.Collections.Generic;
using System.Security;
using Telvonex.BodyWornCamera;
using VideoOS.Platform.DriverFramework;

namespace RecordingTransferDriver.DriverFramework
{
    /// <summary>
    /// The class the host loads from the driver: it names the driver (Constants.DriverId) and creates
    /// one container per hardware; the hardware address names the body-worn source.
    /// </summary>
    public class RecordingTransferDriverDefinition : DriverDefinition
    {
        protected override Container CreateContainer(Uri uri, string userName, SecureString password, ICollection<HardwareSetting> hardwareSettings)
        {
            return new RecordingTransferDriverContainer(this);
        }

        protected override DriverInfo CreateDriverInfo()
        {
            return new DriverInfo(new Guid(Constants.DriverId), Constants.ProductName, Constants.ProductName, Constants.DriverFirmwareVersion);
        }
    }
}
