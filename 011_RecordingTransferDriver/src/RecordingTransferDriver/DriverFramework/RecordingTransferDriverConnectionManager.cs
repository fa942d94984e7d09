using System;
using System.Collections.Generic;
using System.Security;
using VideoOS.Platform.DriverFramework;
using VideoOS.Platform.DriverFramework.Managers;

namespace RecordingTransferDriver.DriverFramework
{
    /// <summary>
    /// The hardware is no device on the network: its address only names the body-worn source whose
    /// recordings and live streams this driver serves.
    /// </summary>
    public class RecordingTransferDriverConnectionManager : ConnectionManager
    {
        private Uri hardwareUri;

        public RecordingTransferDriverConnectionManager(Container container) : base(container)
        {
        }

        public override bool IsConnected => hardwareUri != null;

        public override void Connect(Uri uri, string userName, SecureString password, ICollection<HardwareSetting> hardwareSettings)
        {
            hardwareUri = uri;
        }

        public override void Close()
        {
            hardwareUri = null;
        }

        /// <summary>The host part of the hardware address: the source's id.</summary>
        public string GetHostName()
        {
            return hardwareUri?.Host;
        }
    }
}
