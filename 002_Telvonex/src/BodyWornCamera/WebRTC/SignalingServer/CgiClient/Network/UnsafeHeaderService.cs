using System.Globalization;
using System.Net.Configuration;

namespace Telvonex.BodyWornCamera.WebRTC.SignalingServer.CgiClient.Network
{
    public class UnsafeHeaderService
    {
        public void Start()
        {
            SetAllowUnsafeHeaderParsing20();
        }
        
        private static void SetAllowUnsafeHeaderParsing20()
        {
            //Get the assembly that contains the internal class
            var aNetAssembly = System.Reflection.Assembly.GetAssembly(typeof(SettingsSection));
            if (aNetAssembly != null)
            {
                //Use the assembly in order to get the internal type for the internal class
                var aSettingsType = aNetAssembly.GetType("System.Net.Configuration.SettingsSectionInternal");
                if (aSettingsType != null)
                {
                    //Use the internal static property to get an instance of the internal settings class.
                    //If the static instance isn't created allready the property will create it for us.
                    var anInstance = aSettingsType.InvokeMember("Section",
                      System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.GetProperty, null,
                      null, new object[] { }, CultureInfo.InvariantCulture);

                    if (anInstance != null)
                    {

                        //Locate the private field that contains the strong typed httpwebrequest class that calls the methods that parse the headers
                        var aUnsafeHeaderParsingField = aSettingsType.GetField("useUnsafeHeaderParsing", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                        if (aUnsafeHeaderParsingField != null)
                        {
                            aUnsafeHeaderParsingField.SetValue(anInstance, true);

                        }
                        else
                        {
                            LoggerRegistryConfig.Log.Error("Could not get field info - could not enable unsafe headers");

                        }
                    }
                    else
                    {
                        LoggerRegistryConfig.Log.Error("Could not get instance of Section - could not enable unsafe headers");
                    }
                }
                else
                {
                    LoggerRegistryConfig.Log.Error("Could not get SettingsSectionInternal type - could not enable unsafe headers");

                }
            }
            else
            {
                LoggerRegistryConfig.Log.Error("Could not get assembly for SettingsSection - could not enable unsafe headers");
            }
        }
    }
}
