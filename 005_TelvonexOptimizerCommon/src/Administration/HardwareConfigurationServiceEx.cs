using Telvonex.LoggerRegistryConfig;
using Telvonex.OptimizerCommon.Administration.MipSdk;
using Telvonex.OptimizerCommon.Util;
using System;
using System.ComponentModel;
using System.Linq;
using System.ServiceModel;
using VideoOS.ConfigurationAPI;
using VideoOS.Platform;

namespace Telvonex.OptimizerCommon.Administration
{
    /// <summary>
    /// This configuration service does not extend the <see cref="BaseConfigurationService"/>
    /// because it uses a different approach when invoking requests to the configuration API.
    /// </summary>
    [Localizable(false)]
    public class HardwareConfigurationServiceEx
    {
        private readonly DeviceConfigurationItems deviceConfigurationItems;

        /// <summary>
        /// Initializes the service for devices.
        /// </summary>
        public HardwareConfigurationServiceEx()
        {
            deviceConfigurationItems = new DeviceConfigurationItems();
        }

        /// <summary>
        /// Checks if <paramref name="deviceFqid"/> is an Telvonex device. 
        /// This can be used before calling <see cref="GetDeviceSettings(FQID)"/>.
        /// </summary>
        /// <exception cref="InvalidOperationException">If either the hardware or device configuration item is null.</exception>
        /// <exception cref="FaultException{ServerExceptionFault}">If the <paramref name="deviceFqid"/> is invalid.</exception>
        /// <exception cref="FaultException{UnauthorizedAccessFault}">If the user is not authorized. Usually means that the user is not a member of the administrator role.</exception>
        /// <exception cref="CommunicationException">If there is a communication error between client and server.</exception>
        /// <exception cref="TimeoutException">If the communication times out.</exception>
        /// <param name="deviceFqid"></param>
        /// <returns></returns>
        public bool IsTelvonexDevice(FQID deviceFqid)
        {
            return IsTelvonexDevice(deviceFqid, out _, out var _, out var _);
        }

        /// <summary>
        /// Checks the validity of the <paramref name="device"/> by checking if it is an telvonex device, which then sets variables <paramref name="modelName"/> and <paramref name="channel"/> on success. 
        /// This can be used before calling <see cref="GetDeviceSettings(FQID)"/>.
        /// </summary>
        /// <exception cref="InvalidOperationException">If either the hardware or device configuration item is null.</exception>
        /// <exception cref="FaultException{ServerExceptionFault}">If the <paramref name="device"/> is invalid.</exception>
        /// <exception cref="FaultException{UnauthorizedAccessFault}">If the user is not authorized. Usually means that the user is not a member of the administrator role.</exception>
        /// <exception cref="CommunicationException">If there is a communication error between client and server.</exception>
        /// <exception cref="TimeoutException">If the communication times out.</exception>
        /// <param name="device"></param>
        /// <param name="modelName"></param>
        /// <param name="channel"></param>
        /// <param name="isInterconnected"></param>
        /// <returns></returns>
        public bool IsTelvonexDevice(FQID device, out string modelName, out int channel, out bool isInterconnected)
        {
            string modelChannelStr;
            try
            {
                channel = 0;

                if (XProtectVersionService.IsSameOrNewerServerVersion(XProtectVersions.Version2022R3))
                {
                    deviceConfigurationItems.PopulateModelAndChannel22R3Required(device);
                    modelName = deviceConfigurationItems.IsInterconnected ?
                        GetModelAndChannelFromInterconnectedDevice(out modelChannelStr) :
                        GetModelAndChannel(out modelChannelStr);
                }
                else
                {
                    deviceConfigurationItems.PopulateConfigurationItems(device);
                    modelName = GetModelAndChannel(out modelChannelStr);
                }

                if (int.TryParse(modelChannelStr, out var modelChannel))
                {
                    channel = modelChannel;
                }

                var isTelvonexDevice = !string.IsNullOrEmpty(modelName) && DeviceHelper.IsTelvonexDevice(modelName, out var _, out var _);

                return isTelvonexDevice;
            }
            catch (Exception e)
            {
                if (e is InvalidOperationException)
                {
                    Log.Error("Error checking if Telvonex device", e);
                    // Nothing to try, rethrow
                }
                else if (e is FaultException<VideoOS.ConfigurationAPI.ConfigurationFaultException.ServerExceptionFault> serverException && serverException.Message.ToLowerInvariant().Contains("guid"))
                {
                    Log.Info("Check Telvonex Device failed due to bug when using devicepack 10.3 ");
                }
                else if (e is FaultException<VideoOS.ConfigurationAPI.ConfigurationFaultException.UnauthorizedAccessFault>)
                {
                    Log.Error("Insufficient permissions trying to determine if Telvonex device.", e);
                    // Nothing to try, rethrow
                }
                else if (e is FaultException<VideoOS.ConfigurationAPI.ConfigurationFaultException.ServerExceptionFault>)
                {
                    Log.Error("Server exception when trying to determine if Telvonex device.", e);
                    // Nothing to try, rethrow
                }
                else if (e is System.ServiceModel.CommunicationException)
                {
                    Log.Error("Communication error checking if Telvonex device", e);
                    // Nothing to try, rethrow
                }
                else if (e is TimeoutException)
                {
                    Log.Error("Timeout checking if Telvonex device", e);
                    // Nothing to try, rethrow
                }
                else if(e is MIPException) 
                {
                    Log.Error("Communication error checking if Telvonex device", e);
                    // Nothing to try, rethrow
                }

                throw;
            }
            finally
            {
                isInterconnected = deviceConfigurationItems.IsInterconnected;
            }
        }

        /// <summary>
        /// Obtains the device settings for the <paramref name="device"/>. 
        /// Can be used to replace 
        /// <code>
        /// var deviceSettings = client.GetChildItems($"/{KindFactory.DeviceSettings}({device.ServerId}|{device.ObjectId}|");
        /// var settings = deviceSettings.First(t => t.DisplayName.Equals(DeviceHelper.GetVideoStream(device.ObjectId)));
        /// </code>
        /// in previous implementations to get device settings.
        /// Before calling this method it is smart to check if it is an Telvonex device by using <see cref="IsTelvonexDevice(FQID)"/>.
        /// </summary>
        /// <exception cref="InvalidOperationException">If either the hardware or device configuration item is null.</exception>
        /// <exception cref="FaultException{ServerExceptionFault}">If the <paramref name="device"/> is invalid.</exception>
        /// <exception cref="FaultException{UnauthorizedAccessFault}">If the user is not authorized. Usually means that the user is not a member of the administrator role.</exception>
        /// <exception cref="CommunicationException">If there is a communication error between client and server.</exception>
        /// <exception cref="TimeoutException">If the communication times out.</exception>
        /// <param name="device"></param>
        /// <returns></returns>
        public Property[] GetDeviceSettings(FQID device)
        {
            deviceConfigurationItems.PopulateConfigurationItems(device, fillDeviceSettings: true);

            var deviceChannel =
                deviceConfigurationItems.DeviceConfigurationItem.Properties.FirstOrDefault(p => p.Key == "Channel")?.Value;
            var videoStream = $"Video stream {int.Parse(deviceChannel ?? "0") + 1}";

            return deviceConfigurationItems.DeviceSettingsConfigurationItem.Children.FirstOrDefault(t => t.DisplayName.Equals(videoStream))?.Properties;
        }

        /// <summary>
        /// Gets model and channel for interconnected devices
        /// </summary>
        /// <param name="channelStr"></param>
        /// <returns></returns>
        private string GetModelAndChannelFromInterconnectedDevice(out string channelStr)
        {
            var modelname = deviceConfigurationItems.DeviceSettingsConfigurationItem?.Children?.FirstOrDefault()?.Properties
                ?.FirstOrDefault(p => p.Key.Contains("HardwareModel"))?.Value;
            channelStr = deviceConfigurationItems.DeviceSettingsConfigurationItem?.Children?.FirstOrDefault()?.Properties?.FirstOrDefault(p => p.Key.Contains("DeviceChannel"))?.Value;

            return modelname;
        }

        private string GetModelAndChannel(out string channelStr)
        {
            var modelname = deviceConfigurationItems.HardwareConfigurationItem?.Properties?.FirstOrDefault(p => p.Key == "Model")?.Value;
            channelStr =
                deviceConfigurationItems.DeviceConfigurationItem.Properties.FirstOrDefault(p => p.Key == "Channel")?.Value;
            return modelname;
        }
    }
}
