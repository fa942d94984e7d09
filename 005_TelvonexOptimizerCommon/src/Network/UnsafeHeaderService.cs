using System;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using Telvonex.LoggerRegistryConfig;

namespace Telvonex.OptimizerCommon.Network
{
    /// <summary>
    /// Unifying service for making the dirty runtime changes necessary to deal
    /// with headers that are violating RFCs, by exposing not generally available
    /// functionality.
    /// 
    /// Key points:
    /// 
    /// This class is an attempt to collect all the not-really-working attempts around.
    /// 
    /// Some magic is needed, since Microsoft headers are poisoned by a historically
    /// migration bug that resulted in non-RFC conforming headers,
    /// 
    /// </summary>
    [Localizable(false)]
    public class UnsafeHeaderService
    {
        /// <summary>
        /// Public method for triggering the process.
        /// This should typically be called during the startup process of each Application Domain separately involved.
        /// </summary>
        public void Start()
        {
            SetAllowUnsafeHeaderParsing20();
        }

        static void SetAllowUnsafeHeaderParsing20()
        {
            // Get the Assembly that contains the internal class
            Assembly assembly = Assembly.GetAssembly(typeof(System.Net.Configuration.SettingsSection));
            if (assembly == null)
            {
                Log.Error("Could not get assembly for SettingsSection - could not enable unsafe headers");
                return;
            }

            // Use the assembly in order to get the internal type for the internal class
            Type settingsSectionType = assembly.GetType("System.Net.Configuration.SettingsSectionInternal");
            if (settingsSectionType == null)
            {
                Log.Error("Could not get SettingsSectionInternal type - could not enable unsafe headers");
                return;
            }

            // Use the internal static property to get an instance of the internal settings class.
            // If the static instance isn't created already an ArguementException is thrown.
            object anInstance = settingsSectionType.InvokeMember("Section",
              BindingFlags.Static | BindingFlags.GetProperty | BindingFlags.NonPublic, null, null, new object[] { }, CultureInfo.InvariantCulture);
            if (anInstance == null)
            {
                Log.Error("Could not get instance of Section - could not enable unsafe headers");
                return;
            }

            // Locate the private field on the instance that controls this type of override
            FieldInfo aUseUnsafeHeaderParsing = settingsSectionType
              .GetField("useUnsafeHeaderParsing", BindingFlags.NonPublic | BindingFlags.Instance);
            if (aUseUnsafeHeaderParsing == null)
            {
                Log.Error("Could not get field info - could not enable unsafe headers");
                return;
            }

            // Set the value on the instance to be true!
            aUseUnsafeHeaderParsing.SetValue(anInstance, true);
        }
    }
}
