/*
 * Reads and changes settings of hardware and camera devices on one management server through the
 * configuration API inherited from BaseConfigurationService. User name, related devices and motion
 * detection follow one pattern: change a property, validate the item, save it, then read the saved
 * item back and throw if the change did not stick. Passwords are read and set through a two-call
 * method invocation instead of a property. The two IsTelvonexDevice overloads form a chain: a
 * device FQID is resolved to its parent hardware item, whose driver settings are then searched for
 * a product ID.
 */
using System;
using System.Linq;
using System.ServiceModel;
using Telvonex.BodyWornCamera;
using Telvonex.LoggerRegistryConfig;
using VideoOS.ConfigurationAPI;
using VideoOS.Platform;
using ConfigurationItems = VideoOS.Platform.ConfigurationItems;

namespace Telvonex.OptimizerCommon.Administration
{
    [System.ComponentModel.Localizable(false)]
    internal class HardwareConfigurationService : BaseConfigurationService, IHardwareConfigurationService
    {
        /// <summary>
        /// The site id goes to the base class, which supplies the ServiceSiteId and
        /// ConfigurationService that every method here uses.
        /// </summary>
        public HardwareConfigurationService(ServerId siteId)
            : base(siteId)
        {
        }

        /// <summary>
        /// The item must carry a UserName property, because the Value of the found entry is read
        /// directly.
        /// </summary>
        public string GetUserName(ConfigurationItem hardware)
        {
            return hardware.Properties.FirstOrDefault(p => p.Key == "UserName").Value;
        }

        public void SetUserName(ConfigurationItem hardware, string userName)
        {
            // The property is changed on the caller's own item before validation, so that object
            // keeps the new value even when validation fails.
            var prop = hardware.Properties.FirstOrDefault(p => p.Key == "UserName");
            prop.Value = userName;

            var result = ConfigurationService.ValidateItem(hardware);
            if (result.ValidatedOk)
            {
                // The item the server returns replaces the local reference, so the check below
                // reads what was actually stored rather than the value just written.
                hardware = ConfigurationService.SetItem(hardware).ResultItem;
                if (GetUserName(hardware) != userName)
                {
                    throw new Exception("User could not be set");
                }
            }
            else
            {
                // Validation details reach the message through the result's ToString.
                throw new Exception(string.Format("User could not be set: {0}", result));
            }
        }

        public string GetPassword(ConfigurationItem hardware)
        {
            // The first call, with the flag set, should return an InvokeInfo item for
            // ReadPasswordHardware; null or any other item type falls through to the exception.
            var invokeInfo = InvokeMethod(ServiceSiteId, hardware, "ReadPasswordHardware", true, TimeSpan.FromSeconds(0));
            if (invokeInfo != null && invokeInfo.ItemType == "InvokeInfo")
            {
                // Passing the InvokeInfo back with the flag cleared runs the method; the returned
                // item holds a State property, and the password is taken from its first property,
                // so success relies on that order.
                var invokeResult = InvokeMethod(ServiceSiteId, invokeInfo, "ReadPasswordHardware", false, TimeSpan.FromSeconds(0));
                var state = invokeResult.Properties.FirstOrDefault(p => p.Key == "State");
                if (state != null && state.Value == "Success")
                {
                    return invokeResult.Properties[0].Value;
                }
            }

            // Reached when no InvokeInfo comes back, or when State is missing or is not Success.
            throw new Exception("Failed to retrieve hardware password");
        }

        public void SetPassword(ConfigurationItem hardware, string password)
        {
            // Same two-call pattern as GetPassword, with the new password set as a parameter on
            // the InvokeInfo between the calls.
            var invokeInfo = InvokeMethod(ServiceSiteId, hardware, "ChangePasswordHardware", true, TimeSpan.FromSeconds(0));
            SetParameter(invokeInfo, "Password", password, true);
            var invokeResult = InvokeMethod(ServiceSiteId, invokeInfo, "ChangePasswordHardware", false, TimeSpan.FromSeconds(0));
            var state = invokeResult.Properties.FirstOrDefault(p => p.Key == "State");

            if (state != null && state.Value == "Success")
            {
                // Verification reads the password back through GetPassword, so a failed read
                // surfaces as that method's exception rather than the one below.
                if (GetPassword(hardware) != password)
                {
                    throw new Exception("Failed to set hardware password");
                }
            }
            else
            {
                throw new Exception(string.Format("Failed to set hardware password: {0}", invokeResult));
            }
        }

        /// <summary>
        /// Checks if device is related to a specific path
        /// </summary>
        /// <returns>True if related</returns>
        public bool IsRelated(string cameraDeviceId, string relatedPath)
        {
            // A device's client settings are addressed by its id in brackets; the Related property
            // holds the related paths joined by commas.
            var related = ConfigurationService.GetItem(string.Format("ClientSettings[{0}]", cameraDeviceId));
            var relatedProperty = related.Properties.FirstOrDefault(p => p.Key == "Related");

            // The test is a substring search over the whole list string, not a comparison of its
            // separate entries.
            if (relatedProperty.Value.Contains(relatedPath))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Disables motion detection on a device
        /// </summary>
        public void DisableMotionDetection(string cameraDeviceId)
        {
            var motionDetection = ConfigurationService.GetItem(string.Format("MotionDetection[{0}]", cameraDeviceId));

            // Only the enable flag changes; after validation and saving, the saved copy is
            // checked, and an exception follows if motion detection is still on.
            motionDetection.EnableProperty.Enabled = false;
            var result = ConfigurationService.ValidateItem(motionDetection);
            if (result.ValidatedOk)
            {
                motionDetection = ConfigurationService.SetItem(motionDetection).ResultItem;
                if (motionDetection.EnableProperty.Enabled)
                {
                    throw new Exception("Motion detection could not be disabled");
                }
            }
            else
            {
                throw new Exception(string.Format("Motion detection could not be disabled: {0}", result));
            }
        }

        /// <summary>
        /// Relates a device to another device.
        /// Example; a camera can be related to another device :\Hardware[6]\Camera[1]
        /// </summary>
        public void SetRelatedDevice(string cameraDeviceId, string relatedPath)
        {
            var related = ConfigurationService.GetItem(string.Format("ClientSettings[{0}]", cameraDeviceId));

            // The Related property must exist; an empty string means the device has no relations
            // yet.
            var relatedString = related.Properties.FirstOrDefault(p => p.Key == "Related").Value;
            // Nothing is written when the path is already in the list, so repeated calls add no
            // duplicates.
            if (!relatedString.Contains(relatedPath))
            {
                var relatedTo = string.Empty;
                if (relatedString == string.Empty)
                {
                    relatedTo = relatedPath;
                }
                else
                {
                    // New paths go in front: with a stored list of A and a new path B, the stored
                    // value becomes B,A.
                    relatedTo = relatedPath + "," + relatedString;
                }

                related.Properties.FirstOrDefault(p => p.Key == "Related").Value = relatedTo;

                var result = ConfigurationService.ValidateItem(related);
                if (result.ValidatedOk)
                {
                    related = ConfigurationService.SetItem(related).ResultItem;
                    // Success means the path is present somewhere in the saved value, not that the
                    // whole string matches.
                    if (!related.Properties.FirstOrDefault(p => p.Key == "Related").Value.Contains(relatedPath))
                    {
                        throw new Exception("Related device could not be set");
                    }
                }
                else
                {
                    throw new Exception(string.Format("Related device could not be set: {0}", result));
                }
            }
        }

        public bool IsTelvonexDevice(FQID deviceFqid)
        {
            try
            {
                ConfigurationItems.IConfigurationItem telvonexDeviceChild = null;

                // Only cameras, speakers and metadata devices map to an item that knows its parent
                // hardware. Other kinds throw NotImplementedException, which none of the catches
                // below handle, so it reaches the caller.
                if (deviceFqid.Kind == Kind.Camera) telvonexDeviceChild = new ConfigurationItems.Camera(deviceFqid);
                else if (deviceFqid.Kind == Kind.Speaker) telvonexDeviceChild = new ConfigurationItems.Speaker(deviceFqid);
                else if (deviceFqid.Kind == Kind.Metadata) telvonexDeviceChild = new ConfigurationItems.Metadata(deviceFqid);
                else throw new NotImplementedException("Only works for camera and speakers.");

                // The parent path has the form Hardware[id]; splitting on both brackets gives
                // Hardware, the id and an empty tail, so index 1 is the hardware id.
                var parentSplit = ((ConfigurationItems.IConfigurationChildItem) telvonexDeviceChild).ParentPath.Split('[', ']');

                var hw = ConfigurationService.GetItem($"Hardware[{parentSplit[1]}]");

                // Exceptions that the item overload rethrows are also subject to the catches
                // below.
                return IsTelvonexDevice(hw);
            }
            catch (InvalidOperationException e)
            {
                Log.Error("Error checking if Telvonex device", e);
                return false;
            }
            catch (TimeoutException e)
            {
                Log.Error("Timeout checking if Telvonex device", e);
                return false;
            }
            catch (CommunicationException e)
            {
                Log.Error("Communication error checking if Telvonex device", e);
                return false;
            }
            catch (MIPException e)
            {
                Log.Error("Communication error checking if Telvonex device", e);
                return false;
            }
        }

        public bool IsTelvonexDevice(ConfigurationItem hardware)
        {
            try
            {
                // The Id property, matched by ordinal key, addresses the hardware's driver
                // settings item.
                var idProperty = hardware.Properties.FirstOrDefault(c => string.Equals(c.Key, "Id", StringComparison.Ordinal));

                var hardwareDriverSettings = ConfigurationService.GetItem($"HardwareDriverSettings[{idProperty.Value}]");
                // The first child holds the driver settings; an item with no children throws here,
                // and that exception matches no case below, so it is rethrown.
                var driverSettings = hardwareDriverSettings.Children[0];
                // Product ID keys carry a suffix after this prefix, so the first key that starts
                // with it is taken.
                var prop = driverSettings?.Properties?.FirstOrDefault(p => p.Key.StartsWith("hardware/ProductID/"));

                var value = prop?.Value;

                // The ToLower call makes the marker check case-insensitive; a missing property or
                // an empty value gives false.
                return !string.IsNullOrEmpty(value) && value.ToLower().Contains("telvonex");
            }
            catch (Exception e)
            {
                // FaultException types derive from CommunicationException, so these fault checks
                // must stay ahead of the CommunicationException case, or every fault would return
                // false there.
                if (e is FaultException<ConfigurationFaultException.ServerExceptionFault> &&
                    e.Message.ToLower().Contains(
                        "guid")) // Known bug when using Express/Professional and XProtect 2020 R2 MIP 20.2
                {
                    Log.Info("Check Telvonex Device failed due to bug when using devicepack 10.3 ");
                    return true;
                }

                if (e is FaultException<ConfigurationFaultException.UnauthorizedAccessFault>)
                {
                    Log.Error("Insufficient permissions trying to determine if Telvonex device: " + hardware.DisplayName, e);
                    return true; // to enable user to catch update the permissions, assume the host is always an Telvonex device
                }

                // The case for not getting current configuration.
                if (e is FaultException<ConfigurationFaultException.ServerExceptionFault>)
                {
                    Log.Error("Server exception when trying to determine if Telvonex device: " + hardware.DisplayName, e);
                    return false;
                }

                if (e is CommunicationException)
                {
                    Log.Error("Communication error checking if Telvonex device", e);
                    return false;
                }

                // A bare throw passes any other exception on with its original stack.
                throw;
            }
        }
    }
}
