/*
 * Reads and changes hardware and device settings on one site through ConfigurationService and
 * InvokeMethod. Setters edit the item in place, validate it, write it with SetItem and confirm the
 * change on the returned item, throwing if any step fails. Passwords use a two-call method
 * invocation instead of properties. The IsTelvonexDevice overloads go from a device FQID to its
 * parent hardware and check the driver's product id, turning expected communication and permission
 * faults into true or false.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Security;
using System.ServiceModel;
using Telvonex.LoggerRegistryConfig;
using VideoOS.ConfigurationAPI;
using VideoOS.Platform;
using VideoOS.Platform.ConfigurationItems;
using static VideoOS.ConfigurationAPI.ConfigurationFaultException;

namespace Telvonex.OptimizerCommon.Administration
{
    [Localizable(false)]
    public class HardwareConfigurationService : BaseConfigurationService, IHardwareConfigurationService
    {
        public HardwareConfigurationService(ServerId siteId)
            : base(siteId)
        {
        }

        public ConfigurationItem GetHardwareById(Guid hardwareId)
        {
            return ConfigurationService.GetItem("Hardware[" + hardwareId.ToString().ToLower() + "]");
        }

        public string GetUserName(ConfigurationItem hardware)
        {
            // The property must exist: FirstOrDefault yields null otherwise and reading Value
            // throws; GetAddress works the same way for "Address".
            return hardware.Properties.FirstOrDefault(p => p.Key == "UserName").Value;
        }

        public string GetAddress(ConfigurationItem hardware)
        {
            return hardware.Properties.FirstOrDefault(p => p.Key == "Address").Value;
        }

        public void SetUserName(ConfigurationItem hardware, string userName)
        {
            // The caller's item is changed before validation, so it keeps the new value even if
            // this method throws. The final check uses the item the server returned.
            hardware.Properties.FirstOrDefault(p => p.Key == "UserName").Value = userName;

            ValidateResult result = ConfigurationService.ValidateItem(hardware);
            if (!result.ValidatedOk)
                throw new Exception(string.Format("User could not be set: {0}", result));

            hardware = ConfigurationService.SetItem(hardware).ResultItem;

            if (GetUserName(hardware) != userName)
                throw new Exception("User could not be set");
        }

        public void SetAddress(ConfigurationItem hardware, string address)
        {
            hardware.Properties.FirstOrDefault(p => p.Key == "Address").Value = address;

            ValidateResult result = ConfigurationService.ValidateItem(hardware);
            if (!result.ValidatedOk)
                throw new Exception(string.Format("Address could not be set: {0}", result));

            hardware = ConfigurationService.SetItem(hardware).ResultItem;

            if (GetAddress(hardware) != address)
                throw new Exception("Address could not be set");
        }

        public string GetPassword(ConfigurationItem hardware)
        {
            // both methods with operationInfoRequested = true and = false needs to be called
            var item = this.InvokeMethod(ServiceSiteId, hardware, "ReadPasswordHardware", true, default(TimeSpan));
            if (item != null && item.ItemType == "InvokeInfo")
            {
                var infoItem = this.InvokeMethod(ServiceSiteId, item, "ReadPasswordHardware", false, default(TimeSpan));
                var state = infoItem.Properties.FirstOrDefault(p => p.Key == "State");
                if (state != null && state.Value == "Success")
                {
                    return infoItem.Properties[0].Value;
                }
            }
            throw new Exception("Failed to retrieve hardware password");
        }

        public void SetPassword(ConfigurationItem hardware, string password)
        {
            // both methods with operationInfoRequested = true and = false needs to be called
            var item = this.InvokeMethod(ServiceSiteId, hardware, "ChangePasswordHardware", true, default(TimeSpan));
            // The new password goes into the InvokeInfo item from the first call, which the second
            // call then sends.
            SetParameter(item, "Password", password, true);
            var infoItem = this.InvokeMethod(ServiceSiteId, item, "ChangePasswordHardware", false, default(TimeSpan));

            var state = infoItem.Properties.FirstOrDefault(p => p.Key == "State");
            if (state != null && state.Value == "Success")
            {
                // Success is confirmed by reading the password back, which means two more
                // invocations; a mismatch throws.
                if (GetPassword(hardware) != password)
                {
                    throw new Exception("Failed to set hardware password");
                }
            }
            else
            {
                throw new Exception(string.Format("Failed to set hardware password: {0}", infoItem));
            }
        }

        public bool IsRelated(string cameraDeviceId, string relatedPath)
        {
            // Related holds comma-separated paths and the test is a substring match, so a
            // relatedPath found inside a longer listed path also counts.
            string related = ConfigurationService.GetItem(string.Format("ClientSettings[{0}]", cameraDeviceId))
                .Properties.FirstOrDefault(p => p.Key == "Related").Value;
            if (related.Contains(relatedPath))
            {
                return true;
            }
            return false;
        }

        public void DisableMotionDetection(string cameraDeviceId)
        {
            ConfigurationItem motionDetection = ConfigurationService.GetItem(string.Format("MotionDetection[{0}]", cameraDeviceId));
            motionDetection.EnableProperty.Enabled = false;

            // The returned item is checked as well, so a server that keeps motion detection
            // enabled still raises an error.
            if (ConfigurationService.ValidateItem(motionDetection).ValidatedOk)
            {
                motionDetection = ConfigurationService.SetItem(motionDetection).ResultItem;
                if (motionDetection.EnableProperty.Enabled)
                    throw new Exception("Motion detection could not be disabled");
            }
            else
            {
                throw new Exception("Motion detection could not be disabled");
            }
        }

        public void SetRelatedDevice(string cameraDeviceId, string relatedPath)
        {
            ConfigurationItem clientSettings = ConfigurationService.GetItem(string.Format("ClientSettings[{0}]", cameraDeviceId));
            string related = clientSettings.Properties.FirstOrDefault(p => p.Key == "Related").Value;

            // Writes only when the path is absent, and new paths go in front. Related "Speaker[x]"
            // with "Microphone[y]" becomes "Microphone[y],Speaker[x]"; an empty Related becomes
            // "Microphone[y]".
            if (!related.Contains(relatedPath))
            {
                string relativePath = string.Empty;
                if (related == string.Empty)
                {
                    relativePath = relatedPath;
                }
                else
                {
                    relativePath = relatedPath + "," + related;
                }

                clientSettings.Properties.FirstOrDefault(p => p.Key == "Related").Value = relativePath;

                ValidateResult result = ConfigurationService.ValidateItem(clientSettings);
                if (!result.ValidatedOk)
                    throw new Exception(string.Format("Related device could not be set: {0}", result));

                clientSettings = ConfigurationService.SetItem(clientSettings).ResultItem;
                if (!clientSettings.Properties.FirstOrDefault(p => p.Key == "Related").Value.Contains(relatedPath))
                    throw new Exception("Related device could not be set");
            }
        }

        public string GetDeviceDriverId(string cameraDeviceId)
        {
            // Returns null if the first child has no property whose key contains "DeviceID"; a
            // settings item without children throws.
            return ConfigurationService.GetItem(string.Format("DeviceDriverSettings[{0}]", cameraDeviceId))
                .Children[0].Properties.FirstOrDefault(p => p.Key.Contains("DeviceID"))?.Value;
        }

        public bool IsTelvonexDevice(FQID deviceFqid)
        {
            try
            {
                IConfigurationItem deviceConfigurationItem = null;
                // Camera, Speaker and Metadata are handled. Other kinds throw
                // NotImplementedException, which no catch below handles, so it reaches the caller;
                // the caught errors are logged and give false.
                if (deviceFqid.Kind == Kind.Camera)
                {
                    deviceConfigurationItem = new Camera(deviceFqid);
                }
                else if (deviceFqid.Kind == Kind.Speaker)
                {
                    deviceConfigurationItem = new Speaker(deviceFqid);
                }
                else if (deviceFqid.Kind == Kind.Metadata)
                {
                    deviceConfigurationItem = new VideoOS.Platform.ConfigurationItems.Metadata(deviceFqid);
                }
                else
                {
                    throw new NotImplementedException("Only works for camera and speakers.");
                }

                //Get Hardware through parentPath
                var split = ((IConfigurationChildItem)deviceConfigurationItem).ParentPath.Split('[', ']');
                var hardware = this.ConfigurationService.GetItem("Hardware[" + split[1] + "]");
                return IsTelvonexDevice(hardware);
            }
            catch (InvalidOperationException ex)
            {
                Log.Error("Error checking if Telvonex device", ex);
                return false;
            }
            catch (TimeoutException ex)
            {
                Log.Error("Timeout checking if Telvonex device", ex);
                return false;
            }
            catch (CommunicationException ex)
            {
                Log.Error("Communication error checking if Telvonex device", ex);
                return false;
            }
            catch (MIPException ex)
            {
                Log.Error("Communication error checking if Telvonex device", ex);
                return false;
            }
        }

        public bool IsTelvonexDevice(ConfigurationItem hardware)
        {
            try
            {
                var id = hardware.Properties.FirstOrDefault(c => c.Key == "Id");
                var hardwareDriver = this.ConfigurationService.GetItem("HardwareDriverSettings[" + id.Value + "]").Children[0];
                // Takes the first driver property whose key starts with "hardware/ProductID/"; a
                // missing value gives false, otherwise a case-insensitive "telvonex" match
                // decides.
                string modelJsonBase64 = hardwareDriver?.Properties?.FirstOrDefault(p => p.Key.StartsWith("hardware/ProductID/"))?.Value;
                return !string.IsNullOrEmpty(modelJsonBase64) && modelJsonBase64.ToLowerInvariant().Contains("telvonex");
            }
            catch (Exception ex)
            {
                // Order matters: FaultException<T> derives from CommunicationException, so the
                // fault checks must come before the CommunicationException test. A server fault
                // mentioning "guid" and an authorization fault both give true. Other server faults
                // and communication errors give false, and anything else is rethrown.
                if (ex is FaultException<ServerExceptionFault> && ex.Message.ToLowerInvariant().Contains("guid"))
                {
                    Log.Info("Check Telvonex Device failed due to bug when using devicepack 10.3 ");
                    return true;
                }

                if (ex is FaultException<UnauthorizedAccessFault> authEx)
                {
                    Log.Error("Insufficient permissions trying to determine if Telvonex device: " + hardware.DisplayName, ex);
                    return true;
                }

                if (ex is FaultException<ServerExceptionFault> serverEx)
                {
                    Log.Error("Server exception when trying to determine if Telvonex device: " + hardware.DisplayName, ex);
                    return false;
                }

                if (ex is CommunicationException commEx)
                {
                    Log.Error("Communication error checking if Telvonex device", ex);
                    return false;
                }

                throw;
            }
        }
    }
}
