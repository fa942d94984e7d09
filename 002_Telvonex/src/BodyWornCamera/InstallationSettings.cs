/*
 * Gives installation-level values: a usage-data flag passed through from Settings and an
 * identifier read from the processor through a WMI query.
 */
using Telvonex.OptimizerCommon;
using System.Management;

namespace Telvonex.BodyWornCamera
{
    public class InstallationSettings
    {
        public static bool? UsageDataCollectionEnabled => Settings.UsageDataCollectionEnabled;

        /// <summary>
        /// Not cached, so every read runs a new WMI query.
        /// </summary>
        public static string InstallationId => GetCpuIdentification();

        private static string GetCpuIdentification()
        {
            var id = string.Empty;

            using (var managementClass = new ManagementClass("win32_processor"))
            using (ManagementObjectCollection managementObjectCollection = managementClass.GetInstances())
            {
                // Only the first processor instance is read because the loop breaks after the first
                // assignment. With no instances the result stays empty.
                foreach (ManagementObject managementObject in managementObjectCollection)
                {
                    using (managementObject)
                    {
                        if (id == string.Empty)
                        {
                            id = managementObject.Properties["processorID"].Value.ToString();
                            break;
                        }
                    }
                }
            }

            return id;
        }
    }
}
