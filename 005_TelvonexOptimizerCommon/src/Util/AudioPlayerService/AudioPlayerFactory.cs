/*
 * Picks the newer audio player when the client is 2023 R3 or later, and the legacy control
 * otherwise; the version is checked once per process.
 */
using Telvonex.OptimizerCommon.Administration;

namespace Telvonex.OptimizerCommon.Util.AudioPlayerService
{
    public static class AudioPlayerFactory
    {
        private static readonly bool IsNewAudioPlayerSupported = XProtectVersionService.IsSameOrNewerClientVersion(XProtectVersions.Version2023R3);

        public static IAudioPlayer Create()
        {
            if (IsNewAudioPlayerSupported)
            {
                return new XProtectAudioPlayer();
            }

            return new XProtectAudioPlayerLegacy();
        }
    }
}
