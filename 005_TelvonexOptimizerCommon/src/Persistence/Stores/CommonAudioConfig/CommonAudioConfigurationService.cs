/*
 * Each property and method reads or writes one field of the audio configuration kept in the item
 * store under a fixed GUID. Every read loads the whole configuration again. Every write goes
 * through Update, which loads the whole object, changes one field and saves it back, so the other
 * fields keep their stored values. This class keeps no copy between calls.
 */
using System;

namespace Telvonex.OptimizerCommon.Persistence.Stores.CommonAudioConfig
{
    /// <summary>
    /// Audio settings of all audio modes (which mode, last target and clip per target), stored in the VMS.
    /// </summary>
    public class CommonAudioConfigurationService : ICommonAudioConfigurationService
    {
        private readonly MilestoneItemStoreService<CommonAudioConfiguration> configurationService =
            new MilestoneItemStoreService<CommonAudioConfiguration>(new Guid("0C6D3E21-8F4A-4B5C-A7D2-6E9B1F3C5A48"));

        public AudioManagementMode AudioManagementMode
        {
            get { return configurationService.Load().AudioManagementMode; }
            set { Update(c => c.AudioManagementMode = value); }
        }

        public bool ShownAudioManagementModePrompt
        {
            get { return configurationService.Load().ShownAudioManagementModePrompt; }
            set { Update(c => c.ShownAudioManagementModePrompt = value); }
        }

        public string LastSelectedAudioTargetId
        {
            get { return configurationService.Load().LastSelectedAudioTargetId; }
            set { Update(c => c.LastSelectedAudioTargetId = value); }
        }

        public string GetLastAudioClipForAudioTarget(string audioTargetId)
        {
            // Returns null when no clip was saved for the target. A null target id makes
            // TryGetValue throw ArgumentNullException.
            return configurationService.Load().LastAudioClips.TryGetValue(audioTargetId, out var clipId) ? clipId : null;
        }

        public void SetLastAudioClipForAudioTarget(string audioTargetId, string audioClipId)
        {
            // The indexer adds an entry for a new target and overwrites the entry of a known one.
            Update(c => c.LastAudioClips[audioTargetId] = audioClipId);
        }

        public void Reset()
        {
            // Saves a fresh default object, so the mode returns to Edge, the prompt flag and last
            // target are cleared, and the clip map is empty.
            configurationService.Save(new CommonAudioConfiguration());
        }

        /// <summary>
        /// Loads, changes and saves the whole object, so fields this change does not touch keep
        /// their stored values.
        /// </summary>
        private void Update(Action<CommonAudioConfiguration> change)
        {
            var configuration = configurationService.Load();
            change(configuration);
            configurationService.Save(configuration);
        }
    }
}
