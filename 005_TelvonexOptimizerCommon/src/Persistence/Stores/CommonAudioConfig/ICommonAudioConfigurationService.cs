/*
 * Audio settings shared across modes: the active management mode, whether the mode prompt was
 * shown, the last selected audio target, and the last clip used for each target id.
 */
using static Telvonex.OptimizerCommon.Services.SpeakerManager.Pro.AampApiService.Json.AudioFileDto;

namespace Telvonex.OptimizerCommon.Persistence.Stores.CommonAudioConfig
{
    public interface ICommonAudioConfigurationService
    {
        AudioManagementMode AudioManagementMode { get; set; }

        bool ShownAudioManagementModePrompt { get; set; }

        string LastSelectedAudioTargetId { get; set; }

        string GetLastAudioClipForAudioTarget(string audioTargetId);

        void SetLastAudioClipForAudioTarget(string audioTargetId, string audioClipId);

        void Reset();
    }
    /// <summary>
    /// Edge is 0, so a default-initialized AudioManagementMode selects Edge.
    /// </summary>
    public enum AudioManagementMode
    {
        Edge,
        Legacy,
        Pro,
    }
}
