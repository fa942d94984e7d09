/*
 * Subclasses supply the target list, the clip listing and clip playback. This base class derives
 * the per-camera filter from the target list and implements talking. TalkAsync turns the target's
 * speakers into configuration items the user can reach. When none remain it raises NoConnection
 * through OnAudioActionError. Otherwise it transmits through an OutgoingSpeakerController and
 * re-raises the controller's meter events as OnAudioMeterChanged, with this client as the sender.
 * Dispose follows the standard dispose pattern and leaves an empty hook for subclasses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Telvonex.LoggerRegistryConfig;
using VideoOS.Platform;
using VideoOS.Platform.Data;

namespace Telvonex.OptimizerCommon.Services.SpeakerManager
{
    /// <summary>
    /// What the audio target clients share: targets by camera, talking to a target's speakers
    /// through the VMS and the error and audio meter events.
    /// </summary>
    public abstract class BaseAudioTargetClient : IAudioTargetClient
    {
        public event OutgoingSpeakerController.OutgoingAudioMeterEventHandler OnAudioMeterChanged;

        public event EventHandler<AudioActionErrorEventArgs> OnAudioActionError;

        public abstract IList<IAudioTarget> GetAllAudioTargets();

        /// <summary>
        /// The targets whose cameras include the camera.
        /// </summary>
        public virtual IList<IAudioTarget> GetAudioTargetsForCamera(Guid cameraObjectId)
        {
            // The null-conditional skips null camera entries. Where yields each target once, even
            // when several of its cameras match.
            return GetAllAudioTargets().Where(t => t.Cameras.Any(c => c?.ObjectId == cameraObjectId)).ToList();
        }

        public abstract Task<IList<IAudioTargetClip>> ListMediaClipsAsync(IAudioTarget audioTarget, CancellationToken ct = default);

        public abstract Task StartAudioClipAsync(IAudioTarget audioTarget, IAudioTargetClip clip);

        /// <summary>
        /// Sends the microphone to the target's accessible speakers until cancelled; cancelling
        /// ends with OperationCanceledException.
        /// </summary>
        public virtual async Task TalkAsync(IAudioTarget audioTarget, CancellationToken cancellationToken)
        {
            var speakers = GetAccessibleSpeakerItems(audioTarget);
            // Speakers that resolve to null or throw MIPException have already been dropped, so an
            // empty list means no speaker can be reached.
            if (!speakers.Any())
            {
                FireErrorOccurred(AudioErrors.NoConnection, audioTarget);
                // Returns normally rather than with cancellation, so callers learn of this case
                // only through the error event.
                return;
            }

            using (var controller = new OutgoingSpeakerController())
            {
                controller.OutgoingAudioMeterEvent += Controller_OutgoingAudioMeterEvent;
                try
                {
                    controller.StartTransmit(speakers.Select(s => s.FQID));
                    // Keeps the transmission open. The infinite delay never ends on its own; it
                    // ends only by throwing TaskCanceledException when the token is cancelled.
                    await Task.Delay(Timeout.Infinite, cancellationToken);
                }
                finally
                {
                    // Unsubscribes before stopping, so meter events raised while stopping are not
                    // forwarded. This runs after cancellation and also when StartTransmit throws.
                    controller.OutgoingAudioMeterEvent -= Controller_OutgoingAudioMeterEvent;
                    controller.StopTransmit();
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Empty here. Dispose() calls it with disposing set to true, so a subclass can override it
        /// to release its own resources.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }

        /// <summary>
        /// The target's speakers that this user can see in the VMS configuration.
        /// </summary>
        protected List<Item> GetAccessibleSpeakerItems(IAudioTarget audioTarget)
        {
            var items = new List<Item>();
            foreach (var speaker in audioTarget.Speakers)
            {
                try
                {
                    // A null item is skipped without a log entry. Only a MIPException is logged.
                    var item = Configuration.Instance.GetItem(speaker);
                    if (item != null)
                    {
                        items.Add(item);
                    }
                }
                catch (MIPException e)
                {
                    Log.Error($"Speaker {speaker} of {audioTarget.Name} is not accessible: {e.Message}");
                }
            }

            return items;
        }

        protected void FireErrorOccurred(string error, IAudioTarget audioTarget)
        {
            OnAudioActionError?.Invoke(this, new AudioActionErrorEventArgs(error, audioTarget));
        }

        private void Controller_OutgoingAudioMeterEvent(object sender, OutgoingAudioMeterEventArgs e)
        {
            // Passes the meter data on with this client as the sender in place of the controller.
            OnAudioMeterChanged?.Invoke(this, e);
        }
    }
}
