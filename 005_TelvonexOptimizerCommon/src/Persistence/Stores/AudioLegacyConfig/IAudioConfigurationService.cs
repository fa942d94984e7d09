/*
 * Reports whether the stored audio configuration has the expected version.
 */
namespace Telvonex.OptimizerCommon.Persistence.Stores.AudioLegacyConfig
{
    public interface IAudioConfigurationService
    {
        bool IsConfigurationVersionCorrect();
    }
}
