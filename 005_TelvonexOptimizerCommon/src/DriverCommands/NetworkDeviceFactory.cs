/*
 * Builds a NetworkDevice for direct HTTP(S) access to the hardware behind a hardware, camera or
 * speaker item. It reads the address, user name and password from the VMS configuration. It then
 * maps the hardware settings into SecurityOptions flags and an HTTPS port. Finally it lets
 * DeviceHelper split the address into a host and the port for the chosen scheme. Any other item
 * kind throws.
 */
using System;
using System.ComponentModel;
using Telvonex.OptimizerCommon.Administration;
using Telvonex.OptimizerCommon.Administration.MipSdk;
using Telvonex.OptimizerCommon.Network;
using VideoOS.Platform;

namespace Telvonex.OptimizerCommon.DriverCommands
{
    [Localizable(false)]
    public class NetworkDeviceFactory
    {
        /// <summary>
        /// One instance per thread, created on first use and repopulated on every Create call.
        /// Calls on different threads never share it, and calls on one thread reuse it.
        /// </summary>
        [ThreadStatic]
        private static DeviceConfigurationItems deviceConfigurationItems;

        public static NetworkDevice Create(FQID device)
        {
            // Defaults used when the configuration has no matching entry. httpPort is never read
            // from the settings, so it stays 80 unless the address handling below changes it.
            var address = "http://0.0.0.0/";
            var httpPort = 80;
            var httpsPort = 443;
            var user = "root";
            string pwd;

            var useHttps = false;
            var sec = SecurityOptions.None;

            if (deviceConfigurationItems == null)
            {
                deviceConfigurationItems = new DeviceConfigurationItems();
            }

            if (device.Kind == Kind.Hardware ||
               device.Kind == Kind.Camera ||
               device.Kind == Kind.Speaker)
            {
                // Loads the configuration for this item; its hardware item and hardware settings
                // are read below.
                deviceConfigurationItems.PopulateConfigurationItems(device, true, false, null);

                foreach (var prop in deviceConfigurationItems.HardwareConfigurationItem.Properties)
                {
                    if (prop.Key == "Address")
                    {
                        address = prop.Value;
                    }
                    else if (prop.Key == "UserName")
                    {
                        user = prop.Value;
                    }
                }

                // Only the first settings child is read. Its keys start with a setting name
                // followed by a slash and more text, so prefixes are matched instead of whole
                // keys.
                foreach (var prop in deviceConfigurationItems.HardwareSettingsConfigurationItem.Children[0].Properties)
                {
                    if (prop.Key.StartsWith("hardware/HTTPSEnabled/"))
                    {
                        // Any value other than "yes", compared case-insensitively, turns HTTPS
                        // off. The same rule applies to both validation flags below.
                        useHttps = prop.Value.ToLowerInvariant().Equals("yes");
                    }
                    else if (prop.Key.StartsWith("hardware/HTTPSPort/"))
                    {
                        httpsPort = int.Parse(prop.Value);
                    }
                    else if (prop.Key.StartsWith("hardware/AuthenticationType/"))
                    {
                        if (prop.Value == "Digest")
                        {
                            sec |= SecurityOptions.ForceDigest;
                        }
                    }
                    else if (prop.Key.StartsWith("hardware/HTTPSValidateCertificate/"))
                    {
                        if (prop.Value.ToLowerInvariant().Equals("yes"))
                        {
                            sec |= SecurityOptions.ValidateCertificate;
                        }
                    }
                    else if (prop.Key.StartsWith("hardware/HTTPSValidateHostname/"))
                    {
                        if (prop.Value.ToLowerInvariant().Equals("yes"))
                        {
                            sec |= SecurityOptions.ValidateHostname;
                        }
                    }
                }

                // ForceHttps is added after the loop, so the order of the settings does not
                // matter.
                if (useHttps)
                {
                    sec |= SecurityOptions.ForceHttps;
                }

                pwd = deviceConfigurationItems.GetPassword();
            }
            else
            {
                // Thrown before any host is built, so unsupported kinds never produce a device.
                throw new Exception("LocalDriverCommands only supports Kind.Hardware, Kind.Camera and Kind.Speaker");
            }

            string host;
            //Update port number to the https port so that if the gw is used we mention wright port
            //if we don't set a cert to be used (self signed checks disabled) and the camera expects
            //https regardless of if we force https or http we still connect to the https port
            if (sec.HasFlag(SecurityOptions.ForceHttps))
            {
                host = DeviceHelper.GetHostFromAddress(address, ref httpsPort);
            }
            else
            {
                host = DeviceHelper.GetHostFromAddress(address, ref httpPort);
            }

            // Only the port for the active scheme passes through DeviceHelper by ref. For example,
            // with HTTPS on and HTTPSPort 8443, 8443 goes to the helper and httpPort is passed on
            // as 80.
            return new NetworkDevice(host, user, pwd, httpPort, httpsPort, sec);
        }

    }
}
