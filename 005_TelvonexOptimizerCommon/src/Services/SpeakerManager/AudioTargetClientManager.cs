/*
 * Lazily builds one shared audio target client, choosing its kind from the audio management mode
 * read from a new configuration service. Later reads return the cached client, so later mode
 * changes are not picked up.
 */
using Telvonex.OptimizerCommon.Persistence.Stores.CommonAudioConfig;
using Telvonex.OptimizerCommon.Services.SpeakerManager;
using System;

namespace Telvonex.OptimizerCommon.Services.SpeakerManager
{
    public static class AudioTargetClientManager
    {
        private static IAudioTargetClient instance;

        public static IAudioTargetClient Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = CreateClient(((ICommonAudioConfigurationService)new CommonAudioConfigurationService()).AudioManagementMode);
                }

                return instance;
            }
        }

        private static IAudioTargetClient CreateClient(AudioManagementMode audioManagementMode)
        {
            switch (audioManagementMode)
            {
                case AudioManagementMode.Legacy:
                    return new LegacyAudioTargetClient();
                case AudioManagementMode.Edge:
                    return new EdgeAudioTargetClient();
                case AudioManagementMode.Pro:
                    // Pro mode hands back that type's own shared instance instead of constructing
                    // a new client.
                    return ProAudioTargetClient.Instance;
                default:
                    // An unhandled mode throws before instance is assigned, so it stays null and
                    // the next Instance read tries again.
                    throw new NotSupportedException($"Audio management mode '{audioManagementMode}' is not supported.");
            }
        }
    }
}
