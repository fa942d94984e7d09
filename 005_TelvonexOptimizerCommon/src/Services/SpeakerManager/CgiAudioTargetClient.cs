/*
 * Lists and plays media clips on the speakers of an audio target by sending CGI GET commands to
 * each device through DriverCommandSender. Both public methods first read each speaker's clip list
 * with ListClipsOnSpeakerAsync, which parses the reply with MediaClip.CreateMediaClips and turns
 * failures into FireErrorOccurred reports, retries or empty lists. Clips are matched across
 * speakers by name only, so each speaker plays its own clip number for a given name.
 */
using Telvonex.LoggerRegistryConfig;
using Telvonex.OptimizerCommon.DriverCommands;
using Telvonex.OptimizerCommon.Network;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using VideoOS.Platform;

namespace Telvonex.OptimizerCommon.Services.SpeakerManager
{
    [Localizable(false)]
    public abstract class CgiAudioTargetClient : BaseAudioTargetClient
    {
        private readonly string mediaclipCgiPath = "telvonex-cgi/mediaclip.cgi";
        private readonly string paramCgiPath = "telvonex-cgi/param.cgi";
        private readonly string playClipPath = "action=play&clip={0}";
        private readonly string listClipsPath = "action=list&group=MediaClip";
        /// <summary>
        /// Total tries per speaker; only the EmptyMediaClipBug failure is retried, so four of those
        /// in a row end in null.
        /// </summary>
        private const int ListMediaClipsReconnectionAttempts = 4;

        public override async Task<IList<IAudioTargetClip>> ListMediaClipsAsync(
            IAudioTarget audioTarget, CancellationToken ct = default(CancellationToken))
        {
            var speakerItems = GetAccessibleSpeakerItems(audioTarget);
            var speakerCount = speakerItems.Count;
            // Counts how many speakers list each clip; MediaClip compares and hashes by Name, so
            // same-named clips with different numbers share one entry.
            var mediaClipCount = new Dictionary<MediaClip, int>();

            foreach (var speakerItem in speakerItems)
            {
                ct.ThrowIfCancellationRequested();
                var mediaClips = await ListClipsOnSpeakerAsync(speakerItem, audioTarget);
                // A null list means the speaker could not be read, so it is taken out of
                // speakerCount; an empty list still counts as a speaker that holds no clips.
                // CreateMediaClips drops repeated names, so one speaker adds at most one to a
                // clip's count.
                if (mediaClips != null)
                    foreach (var mediaClip in mediaClips)
                        mediaClipCount[mediaClip] = mediaClipCount.ContainsKey(mediaClip)
                            ? mediaClipCount[mediaClip] + 1
                            : 1;
                else
                    speakerCount--;
            }

            ct.ThrowIfCancellationRequested();
            // Keeps only clips found on every speaker that answered. Example: three speakers, one
            // returns null, so speakerCount is 2; a clip on both others has count 2 and is kept, a
            // clip on one has count 1 and is dropped.
            return mediaClipCount.Keys
                .Where(k => mediaClipCount[k] >= speakerCount)
                .Select(clip => new CgiAudioTargetClip(clip))
                .ToArray();
        }

        public override async Task StartAudioClipAsync(IAudioTarget audioTarget, IAudioTargetClip clip)
        {
            if (!(clip is CgiAudioTargetClip cgiClip))
                throw new ArgumentException("Expected a legacy media clip.", nameof(clip));

            var speakerItems = GetAccessibleSpeakerItems(audioTarget);
            var clipName = cgiClip.UnderlyingClip;

            // List all clips to ensure they still exist
            var clipsOnDevice = new Dictionary<FQID, List<MediaClip>>();
            // Lists are read again so that each speaker only plays a clip it still holds; speakers
            // whose list came back null get no entry and are skipped below.
            foreach (var speakerItem in speakerItems)
            {
                var clips = await ListClipsOnSpeakerAsync(speakerItem, audioTarget);
                if (clips != null)
                    clipsOnDevice[speakerItem.FQID] = clips;
            }

            foreach (var speakerItem in speakerItems)
            {
                if (!clipsOnDevice.ContainsKey(speakerItem.FQID)) continue;

                try
                {
                    // IndexOf matches by name, so the entry found carries this speaker's own clip
                    // number, which is what the play command sends.
                    var index = clipsOnDevice[speakerItem.FQID].IndexOf(clipName);
                    if (index >= 0)
                    {
                        var cgiClipToPlay = clipsOnDevice[speakerItem.FQID][index];
                        IDeviceDriver deviceDriver = new DriverCommandSender(speakerItem.FQID);
                        await deviceDriver.SendGetCommandAsync(mediaclipCgiPath, string.Format(playClipPath, cgiClipToPlay.Number));
                    }
                }
                catch (DeviceDriverException e)
                {
                    // A driver failure on one speaker is reported and the loop goes on to the
                    // others.
                    FireErrorOccurred(e.Message, audioTarget);
                }
            }
        }

        /// <summary>
        /// Returns the parsed list, an empty list when the device has no clip path or a GUID fault
        /// occurs, or null when the speaker could not be read.
        /// </summary>
        private async Task<List<MediaClip>> ListClipsOnSpeakerAsync(Item speakerItem, IAudioTarget audioTarget)
        {
            for (var i = 0; i < ListMediaClipsReconnectionAttempts; i++)
            {
                try
                {
                    IDeviceDriver deviceDriver = new DriverCommandSender(speakerItem.FQID);
                    var clipListString =
                        await deviceDriver.SendGetCommandAsync(paramCgiPath, listClipsPath);

                    // An empty reply is reported as no connection but is still parsed, which
                    // yields an empty list.
                    if (string.IsNullOrEmpty(clipListString))
                    {
                        FireErrorOccurred(AudioErrors.NoConnection, audioTarget);
                    }
                    return MediaClip.CreateMediaClips(clipListString);
                }
                catch (DeviceDriverException e)
                {
                    FireErrorOccurred(e.Message, audioTarget);
                    return null;
                }
                catch (PathNotFoundMIPException e)
                {
                    Log.Error(e.Message, e);
                    // Do not report to user, as this may be a device without media clip support
                    return new List<MediaClip>();
                }
                catch (FaultException e) when (!IsHotFixError(e))
                {
                    // Faults without "guid" in their message count as access denied; those with it
                    // skip this filter and reach the general catch below.
                    FireErrorOccurred(Properties.Resources.SpeakerAccessDenied, audioTarget);
                    return null;
                }
                catch (Exception e)
                {
                    // CreateNewMediaClip throws this message when a group of lines matches neither
                    // pattern; it is the only failure that loops for another try.
                    if (e.Message == AudioErrors.EmptyMediaClipBug)
                        continue;

                    if (IsHotFixError(e))
                    {
                        FireErrorOccurred(e.Message, audioTarget);
                        return new List<MediaClip>();
                    }

                    // Any other failure, such as a clip number that does not parse, goes to the
                    // caller.
                    throw;
                }
            }
            return null;
        }

        private bool IsHotFixError(Exception ex) => ex.Message.ToLowerInvariant().Contains("guid") && ex is FaultException;
    }
}
