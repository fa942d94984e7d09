/*
 * Reads a hardware password through the configuration API's two-step invoke. It returns an empty
 * string whenever any step does not succeed.
 */
using Telvonex.LoggerRegistryConfig;
using Telvonex.OptimizerCommon.Administration.MipSdk;
using System.Linq;
using System.ServiceModel;
using VideoOS.ConfigurationAPI;
using VideoOS.Platform;

namespace Telvonex.OptimizerCommon.Util
{
    public class Utility
    {
        public static string GetPassword(ConfigurationItem item, ConfigApiClient client)
        {
            try
            {
                // The first call returns an InvokeInfo item; passing that item back runs the
                // method and yields an InvokeResult.
                ConfigurationItem invokeInfo = client.InvokeMethod(item, "ReadPasswordHardware");
                if (invokeInfo != null && invokeInfo.ItemType == "InvokeInfo")
                {
                    ConfigurationItem invokeResult = client.InvokeMethod(invokeInfo, "ReadPasswordHardware");
                    if (invokeResult != null && invokeResult.ItemType == "InvokeResult")
                    {
                        var prop = invokeResult.Properties.FirstOrDefault(p => p.Key == "State");
                        if (prop != null && prop.Value == "Success")
                        {
                            // The password is taken from the first property of the result,
                            // whatever its key; the State check only decides whether it is
                            // returned.
                            return invokeResult.Properties[0].Value;
                        }
                    }
                }
            }
            catch (FaultException<System.ArgumentNullException> e)
            {
                Tracker.Instance.TrackError("Argument Null Exception", e, $"item = {item}");
            }

            // Reached on a reply of the wrong item type, a State other than Success, or a
            // null-argument fault, which is tracked first.
            return string.Empty;
        }
    }
}
