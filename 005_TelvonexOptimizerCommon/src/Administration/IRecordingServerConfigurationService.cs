/*
 * Declares how hardware is added to, deleted from and looked up on a recording server. The TryGet
 * methods return whether the lookup succeeded and hand the item back through an out parameter.
 */
using VideoOS.ConfigurationAPI;

namespace Telvonex.OptimizerCommon.Administration
{
    public interface IRecordingServerConfigurationService
    {
        ConfigurationItem AddHardware(ConfigurationItem recordingServer, string hardwareAddress, string hardwareDriverPath, string username, string password, string customData = null);

        void DeleteHardware(ConfigurationItem hardware);

        bool TryGetHardwareDriverById(ConfigurationItem recordingServer, string id, out ConfigurationItem driver);

        bool TryGetHardwareById(ConfigurationItem recordingServer, string id, out ConfigurationItem hardware);
    }
}
