/*
 * Collects legacy audio groups from every site that SiteFinder returns. The master site is loaded
 * through the writable configuration service and every other site through a read-only one. After
 * each site's groups are appended, the combined list is scrubbed of null groups, groups without an
 * Id, and null entries in their speaker, camera and zone lists. Corruption is reported to the
 * tracker only once for the life of the class. A site that fails to load is logged or tracked and
 * skipped, so the result holds whatever the other sites supplied.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.ServiceModel;
using Telvonex.OptimizerCommon.Persistence.Stores.AudioLegacyConfig;
using Telvonex.OptimizerCommon.Util;
using Telvonex.LoggerRegistryConfig;
using VideoOS.ConfigurationApi.ClientService;
using VideoOS.Platform;

namespace Telvonex.OptimizerCommon.Services.SpeakerManager.Legacy
{
    [Localizable(false)]
    internal class LegacySpeakerHelper
    {
        private static readonly string AudioCorruption = "Audio Configuration Corruption Detected";
        /// <summary>
        /// These static flags make the corruption and federation telemetry fire only on their first
        /// occurrence.
        /// </summary>
        private static bool audioCorruptionTracked;
        private static bool hasTrackedFederatedOnce;

        public static List<AudioGroup> GetAudioGroupsFromAllServers()
        {
            var audioGroups = new List<AudioGroup>();

            var siteFinder = new SiteFinder();
            var federatedSites = siteFinder.FindAll().ToList();

            // The federation event is sent only when more than one site is found, and only on the
            // first such call.
            if (federatedSites.Count > 1 && !hasTrackedFederatedOnce)
            {
                hasTrackedFederatedOnce = true;
                Tracker.Instance.TrackEvent("Federated System", "ServerCount", federatedSites.Count);
            }

            foreach (var siteData in federatedSites)
            {
                try
                {
                    AudioConfiguration audioConfiguration;
                    if (siteData.IsMasterSite)
                    {
                        audioConfiguration = new AudioConfigurationService().Load();
                    }
                    else
                    {
                        var audioConfigurationService = new AudioConfigurationServiceReadOnly(siteData.SiteId);
                        audioConfiguration = audioConfigurationService.Load();
                    }

                    // Groups accumulate across sites, so each clean-up pass runs over all groups
                    // gathered so far, not just this site's groups.
                    audioGroups.AddRange(audioConfiguration.FolderToAudioGroupMap.Values.ToList());
                    CleanUpAudioConfiguration(audioGroups);
                }
                catch (MIPException e)
                {
                    Log.Error(String.Format("Audio configuration failed to load from site: {0}", siteData?.SiteId?.Id), e);
                }
                catch (FaultException<UnauthorizedAccessFault> e)
                {
                    Log.Error(String.Format("Audio configuration failed to load from site: {0}", siteData?.SiteId?.Id), e);
                }
                catch (ObjectDisposedException e)
                {
                    Log.Error(String.Format("Audio configuration failed to load. Site: {0}. {1}", siteData?.SiteId?.Id, e.Message));
                }
                catch (Exception e)
                {
                    // Any other exception goes to the tracker instead of the log; in every case
                    // the loop moves on to the next site.
                    Tracker.Instance.TrackError("Load Audio Configuration Error", e, $"{siteData?.SiteId?.Id}");
                }
            }

            return audioGroups;
        }


        #region Removes any 'null' entries in the configuration.
        // This should not happen in the first place 
        // but to be sure that it will not cause an exception 
        // 'null' entries needs to be removed.

        private static void CleanUpAudioConfiguration(List<AudioGroup> audioGroups)
        {
            // Example: a list holding one null group, or one group whose Id is null, is emptied
            // here without being tracked as corruption; the ?. operator keeps the null-group case
            // from throwing.
            if (audioGroups.Count == 1 && audioGroups[0]?.Id == null) // List contains only a null entry
            {
                audioGroups.Clear();
                return;
            }
            RemoveAnyNullsFromConfiguration(audioGroups);
        }

        private static void RemoveAnyNullsFromConfiguration(List<AudioGroup> audioGroups)
        {
            try
            {
                // Iterates from the end so that RemoveAt does not shift entries that have not been
                // visited yet.
                for (int i = audioGroups.Count - 1; i >= 0; i--)
                {
                    if (audioGroups[i] == null)
                    {
                        TrackAudioCorruption("AudioGroup was null");
                        audioGroups.RemoveAt(i);
                        continue;
                    }
                    if (audioGroups[i].Id == null)
                    {
                        TrackAudioCorruption("AudioGroup.Id was null");
                        audioGroups.RemoveAt(i);
                        continue;
                    }

                    // Null lists are replaced with empty ones rather than dropping the group, so
                    // the group survives with nothing in that list.
                    if (audioGroups[i].SpeakerList == null)
                    {
                        TrackAudioCorruption("SpeakerList was null");
                        audioGroups[i].SpeakerList = new List<FQID>();
                    }
                    else
                    {
                        // RemoveNullsFromList edits the list in place and returns the same
                        // instance, so this assignment keeps the original reference.
                        audioGroups[i].SpeakerList = RemoveNullsFromList(audioGroups[i].SpeakerList, audioGroups[i].Name);
                    }

                    if (audioGroups[i].CameraList == null)
                    {
                        TrackAudioCorruption("CameraList was null");
                        audioGroups[i].CameraList = new List<FQID>();
                    }
                    else
                    {
                        audioGroups[i].CameraList = RemoveNullsFromList(audioGroups[i].CameraList, audioGroups[i].Name);
                    }

                    if (audioGroups[i].ZoneList == null)
                    {
                        TrackAudioCorruption("ZoneList was null");
                        audioGroups[i].ZoneList = new List<Zone>();
                    }
                    else
                    {
                        audioGroups[i].ZoneList = RemoveNullsFromList(audioGroups[i].ZoneList, audioGroups[i].Name);
                    }
                }
            }
            catch (Exception e)
            {
                // A failure partway through is tracked and swallowed, which can leave the list
                // only partly cleaned.
                Tracker.Instance.TrackError("Exception at AudioConfiguration validation", e);
            }
        }

        private static List<T> RemoveNullsFromList<T>(List<T> list, string name)
        {
            for (int i = list.Count - 1; i >= 0; i--)
            {
                if (list[i] == null)
                {
                    // For null list entries, the owning group's name is reported as the error
                    // text.
                    TrackAudioCorruption(name);
                    list.RemoveAt(i);
                }
            }
            return list;
        }

        private static void TrackAudioCorruption(string error)
        {
            // Only the first corruption of any kind is reported; later ones are dropped even when
            // their messages differ.
            if (!audioCorruptionTracked)
            {
                Tracker.Instance.TrackError(AudioCorruption, null, error);
                audioCorruptionTracked = true;
            }
        }
        #endregion
    }
}
