/*
 * Reads a hardware password through a configuration API client, returning an empty string instead
 * of throwing when the read does not succeed, unlike HardwareConfigurationService.GetPassword.
 */
using System;
using VideoOS.ConfigurationAPI;
using System.Linq;
using System.ServiceModel;
using Telvonex.BodyWornCamera;
using Telvonex.LoggerRegistryConfig;
using VideoOS.Platform;

namespace Telvonex.OptimizerCommon.Administration
{
    class Utility
    {
        public static string GetPassword(ConfigurationItem item, MipSdk.ConfigApiClient client)
        {
            try
            {
                // Two calls to the same method. The first should yield an InvokeInfo item; passed
                // back, that item runs the read and yields an InvokeResult whose State must be
                // Success, and the password is its first property.
                var invokeInfo = client.InvokeMethod(item, "ReadPasswordHardware");
                if (invokeInfo != null && invokeInfo.ItemType == "InvokeInfo")
                {
                    var invokeResult = client.InvokeMethod(invokeInfo, "ReadPasswordHardware");
                    if (invokeResult != null && invokeResult.ItemType == "InvokeResult")
                    {
                        var state = invokeResult.Properties.FirstOrDefault(p => p.Key == "State");
                        if (state != null && state.Value == "Success")
                        {
                            return invokeResult.Properties[0].Value;
                        }
                    }
                }
            }
            catch (FaultException<ArgumentNullException> e)
            {
                // The fault is reported together with the item, and the method then falls through
                // to the empty-string result.
                Tracking.Tracker.Instance.TrackError("Argument Null Exception", e, $"item = {item}");
            }
            return string.Empty;
        }
    }
}
