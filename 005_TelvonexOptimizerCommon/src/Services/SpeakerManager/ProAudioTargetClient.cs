/*
 * Adapts the professional audio system to the surveillance client's audio-target interface. Zones
 * and stored clips come from the audio configuration service. Playing a clip or talking first
 * needs a speaker reservation on the device driver. One reservation is cached and reused under a
 * semaphore while it is for the same site and target and has more than five minutes left. Failures
 * are mapped to readable messages through the error event; driver errors stop there and any other
 * exception is rethrown to the caller.
 */
using Telvonex.ApplicationTracking;
using Telvonex.OptimizerCommon.DriverCommands;
using Telvonex.OptimizerCommon.DriverCommands.Aamp;
using Telvonex.OptimizerCommon.Network;
using Telvonex.OptimizerCommon.Persistence;
using Telvonex.OptimizerCommon.Persistence.Stores.AudioProConfig;
using Telvonex.OptimizerCommon.Properties;
using Telvonex.OptimizerCommon.Services.SpeakerManager.Pro.AampApiService;
using Telvonex.OptimizerCommon.Util;
using Telvonex.OptimizerCommon.Util.Data;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Telvonex.LoggerRegistryConfig;

namespace Telvonex.OptimizerCommon.Services.SpeakerManager
{
    /// <summary>
    /// Sole client instance for the audio system, holding at most one cached speaker reservation at
    /// a time.
    /// </summary>
    internal class ProAudioTargetClient : BaseAudioTargetClient
    {
        private const string ReservationEndpoint = "api/v1/reservation";
        private const string AudioClipEndpoint = "api/v1/audio-clip";

        private static ProAudioTargetClient instance;
        /// <summary>
        /// Last reservation created on the driver; it is read and replaced only while
        /// reservationLock is held, except in Dispose.
        /// </summary>
        private ProSpeakerReservation cachedSpeakerReservation;

        private readonly IAudioProConfigurationService audioProConfigService = new AudioProConfigurationService();
        private readonly SemaphoreSlim reservationLock = new SemaphoreSlim(1, 1);
        /// <summary>
        /// A cached reservation is reused only while more than this much time remains before it
        /// expires.
        /// </summary>
        private readonly TimeSpan speakerReservationReuseMargin = TimeSpan.FromMinutes(5);

        private ProAudioTargetClient() { }

        /// <summary>
        /// Created lazily on first access; the constructor is private, so this is the only way to
        /// get a client.
        /// </summary>
        public static ProAudioTargetClient Instance => instance ?? (instance = new ProAudioTargetClient());


        /// <summary>
        /// Builds one target per configured zone, resolving its camera IDs to camera items; if the
        /// store throws, the targets built so far are returned.
        /// </summary>
        public override IList<IAudioTarget> GetAllAudioTargets()
        {
            var allTargets = new List<IAudioTarget>();
            try
            {
                var zones = audioProConfigService.Zones;
                foreach (var zone in zones)
                {
                    var cameraFqids = new List<VideoOS.Platform.FQID>();
                    var cameraIds = audioProConfigService.GetCameraIdsForZone(zone);
                    foreach (var camId in cameraIds)
                    {
                        // Camera IDs that no longer resolve to a configured camera are skipped
                        // rather than failing the zone.
                        var cam = VideoOS.Platform.Configuration.Instance.GetItem(Guid.Parse(camId), VideoOS.Platform.Kind.Camera);
                        if (cam != null) cameraFqids.Add(cam.FQID);
                    }
                    // Speakers start empty; the speaker chosen by a reservation is filled in by
                    // UpdateAudioTargetSpeakersFromReservation when audio is started.
                    allTargets.Add(new ProAudioTarget(zone, new List<VideoOS.Platform.FQID>(), cameraFqids));
                }
            }
            catch (MilestoneItemStoreServiceException ex)
            {
                Log.Error("Error fetching Pro zones.", ex);
            }
            return allTargets;
        }

        /// <summary>
        /// Returns every stored audio file as a clip for any target, as an already completed task;
        /// a store failure yields an empty list.
        /// </summary>
        public override Task<IList<IAudioTargetClip>> ListMediaClipsAsync(
            IAudioTarget audioTarget, CancellationToken ct = default)
        {
            try
            {
                IList<IAudioTargetClip> media = audioProConfigService.AudioFiles.Select(audioFile =>
                    (IAudioTargetClip)new ProAudioTargetClip(audioFile)).ToList();
                return Task.FromResult(media);
            }
            catch (MilestoneItemStoreServiceException ex)
            {
                Log.Error("Error fetching audio clips.", ex);
                return Task.FromResult<IList<IAudioTargetClip>>(new List<IAudioTargetClip>());
            }
        }

        public override async Task StartAudioClipAsync(IAudioTarget audioTarget, IAudioTargetClip clip)
        {
            ProSpeakerReservation activeReservation = null;
            var proAudioTarget = (audioTarget as ProAudioTarget)
                ?? throw new ArgumentException("audioTarget is not set or of type ProAudioTarget");

            try
            {
                // The reservation must exist before the target's speaker can be set, because the
                // speaker is picked by the reservation's channel.
                activeReservation = await GetSpeakerReservationAsync(proAudioTarget);
                UpdateAudioTargetSpeakersFromReservation(proAudioTarget, activeReservation);

                await SendAudioClipToDriverAsync(activeReservation, clip);
            }
            catch (Exception ex)
            {
                Log.Error($"Start audio clip failed. {ex.Message} ({ex.GetType()})");
                await HandleAudioActionErrorAsync(ex, audioTarget);

                // Driver and driver-response errors end here after being reported through the
                // error event; any other exception, including AampApiException from a bad play
                // code, is reported and then rethrown.
                if (!(ex is DeviceDriverException || ex is AampDriverResponseException))
                {
                    throw;
                }
            }
        }

        public override async Task TalkAsync(IAudioTarget audioTarget, CancellationToken cancellationToken)
        {
            ProSpeakerReservation activeReservation = null;
            var proAudioTarget = (audioTarget as ProAudioTarget)
                ?? throw new ArgumentException("audioTarget is not set or of type ProAudioTarget");

            try
            {
                // May reuse the cached reservation, so the time left is checked again before
                // talking.
                activeReservation = await GetSpeakerReservationAsync(proAudioTarget);
                UpdateAudioTargetSpeakersFromReservation(proAudioTarget, activeReservation);

                var timeUntilExpiry = activeReservation.ExpiresUtc - DateTime.UtcNow;
                if (timeUntilExpiry <= TimeSpan.Zero)
                {
                    throw new TimeoutException("Speaker reservation expired");
                }

                // The linked token cancels talking either when the caller cancels or when the
                // reservation expires, whichever comes first.
                using (var reservationCts = new CancellationTokenSource(timeUntilExpiry))
                using (var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, reservationCts.Token))
                {
                    try
                    {
                        await base.TalkAsync(audioTarget, linkedCts.Token);
                    }
                    catch (OperationCanceledException) when (!cancellationToken.IsCancellationRequested)
                    {
                        Log.Debug("Speaker reservation expired during talk - renew reservation and continue");
                        // Re-entering TalkAsync gets a fresh reservation: the expired cached one
                        // has less than the reuse margin left, so GetSpeakerReservationAsync
                        // removes it and creates a new one.
                        await TalkAsync(audioTarget, cancellationToken);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error($"Talk to audio target failed. {ex.Message} ({ex.GetType()})");
                await HandleAudioActionErrorAsync(ex, audioTarget);

                if (!(ex is DeviceDriverException || ex is AampDriverResponseException))
                {
                    throw;
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (cachedSpeakerReservation != null)
                {
                    // Waits for the remove request to finish so the device reservation is released
                    // before the lock is disposed; reset failures from the driver are only logged.
                    Task.Run(() => ResetReservationOnDriverAsync(cachedSpeakerReservation)).GetAwaiter().GetResult();
                }
                reservationLock.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Sends a create request for this target's speaker ID and wraps the reply's ID, expiry and
        /// speaker channel with the driver used, so later calls reach the same driver.
        /// </summary>
        private async Task<ProSpeakerReservation> CreateReservationAsync(ProAudioTarget proAudioTarget)
        {
            if (!TryGetDeviceDriverForZone(proAudioTarget, out var deviceDriver))
            {
                throw new DeviceDriverException(Resources.AampHardwareError);
            }

            var reservationRequestData = new ReservationRequestData(
                method: "create",
                targetIds: new List<string> { proAudioTarget.Id },
                reservationId: Guid.Empty);
            var body = JsonConvert.SerializeObject(reservationRequestData);

            var reservationResponseStr = await deviceDriver.SendPostCommandAsync(ReservationEndpoint, body);

            var reservationResponseData = JsonConvert.DeserializeObject<CreateReservationResponseData>(reservationResponseStr);
            // A failed status in the reply throws here, so no reservation is returned or cached.
            reservationResponseData.EnsureSuccessStatusCode(ReservationEndpoint);

            return new ProSpeakerReservation(
                reservationResponseData.ReservationId,
                reservationResponseData.ExpiresUtc,
                reservationResponseData.VmsSpeakerChannel,
                proAudioTarget,
                deviceDriver);
        }

        /// <summary>
        /// Asks the driver to play one clip under the given reservation; both the driver reply
        /// status and the AAMP code inside it must be OK.
        /// </summary>
        private async Task SendAudioClipToDriverAsync(ProSpeakerReservation reservation, IAudioTargetClip clip)
        {
            var requestData = new TriggerAudioClipRequestData(
                reservation.Id,
                new List<string> { clip.ClipId });
            var body = JsonConvert.SerializeObject(requestData);

            var resultStr = await reservation.DeviceDriver.SendPostCommandAsync(AudioClipEndpoint, body);
            var resultData = JsonConvert.DeserializeObject<TriggerAudioClipResponseData>(resultStr);
            resultData.EnsureSuccessStatusCode(AudioClipEndpoint);

            if (resultData.AampCode != HttpStatusCode.OK)
            {
                throw new AampApiException($"Bad AAMP response code when trying to play clip: {resultData.AampCode}");
            }
        }

        /// <summary>
        /// Sends a remove request for the reservation's ID; driver errors are logged and swallowed
        /// so a failed removal never reaches the caller.
        /// </summary>
        private async Task ResetReservationOnDriverAsync(ProSpeakerReservation reservation)
        {
            try
            {
                var requestData = new ReservationRequestData(
                    method: "remove",
                    targetIds: null,
                    reservationId: reservation.Id);
                var body = JsonConvert.SerializeObject(requestData);

                var responseStr = await reservation.DeviceDriver.SendPostCommandAsync(ReservationEndpoint, body);
                var data = JsonConvert.DeserializeObject<BaseResponseData>(responseStr);
                data.EnsureSuccessStatusCode(ReservationEndpoint);
            }
            catch (DeviceDriverException ex)
            {
                Log.Error("Failed to reset speaker reservation. " + ex.Message);
            }
        }

        /// <summary>
        /// The driver is addressed through the first speaker configured for the target's site; it
        /// fails when that speaker item cannot be found.
        /// </summary>
        private bool TryGetDeviceDriverForZone(ProAudioTarget proAudioTarget, out IDeviceDriver deviceDriver)
        {
            var speakerIds = GetVmsSpeakerIdsForAudioTargetSite(proAudioTarget);

            if (speakerIds.Any())
            {
                var deviceItem = VideoOS.Platform.Configuration.Instance.GetItem(
                    speakerIds.First(),
                    VideoOS.Platform.Kind.Speaker);
                if (deviceItem != null)
                {
                    deviceDriver = new DriverCommandSender(deviceItem.FQID);
                    return true;
                }
            }

            deviceDriver = null;
            return false;
        }

        private void UpdateAudioTargetSpeakersFromReservation(ProAudioTarget proAudioTarget, ProSpeakerReservation reservation)
        {
            var speakerIds = GetVmsSpeakerIdsForAudioTargetSite(proAudioTarget);
            // The reservation's speaker channel is used as an index into the site's speaker list;
            // for example, channel 2 selects the third speaker ID.
            var speakerId = speakerIds.ElementAt(reservation.VmsSpeakerChannel);

            var speakerItem = VideoOS.Platform.Configuration.Instance.GetItem(speakerId, VideoOS.Platform.Kind.Speaker);
            if (speakerItem == null)
            {
                throw new DeviceDriverException(Resources.AampHardwareError);
            }
            // Replacing the list leaves exactly one speaker, the one the device reserved.
            proAudioTarget.Speakers.Clear();
            proAudioTarget.Speakers.Add(speakerItem.FQID);
        }

        /// <summary>
        /// Looks up the site of the target's zone and returns its speaker IDs, throwing when the
        /// site is unknown or has no speakers.
        /// </summary>
        private List<Guid> GetVmsSpeakerIdsForAudioTargetSite(ProAudioTarget proAudioTarget)
        {
            var site = audioProConfigService.Sites
                .FirstOrDefault(s => s.Id == proAudioTarget.UnderlyingProZone.SiteId);

            var speakerIds = site?.SpeakerIds;

            if (speakerIds == null || !speakerIds.Any())
            {
                throw new InvalidOperationException(
                    $"No VMS speakers found for site '{proAudioTarget.UnderlyingProZone.SiteId}' " +
                    $"in Pro zone '{proAudioTarget.UnderlyingProZone.Id}'.");
            }

            return speakerIds ?? new List<Guid>();
        }

        /// <summary>
        /// Returns the cached reservation when it can be reused, otherwise removes it from the
        /// driver and creates a new one, all under the lock so concurrent callers never create two.
        /// </summary>
        private async Task<ProSpeakerReservation> GetSpeakerReservationAsync(ProAudioTarget proAudioTarget)
        {
            await reservationLock.WaitAsync();
            try
            {
                if (cachedSpeakerReservation != null && cachedSpeakerReservation.Id != Guid.Empty)
                {
                    var cachedZone = cachedSpeakerReservation.ProAudioTarget.UnderlyingProZone;

                    var timeUntilExpiry = cachedSpeakerReservation.ExpiresUtc - DateTime.UtcNow;
                    // For example, with expiry 4 minutes away the margin of 5 minutes is not
                    // exceeded, so a new reservation is made.
                    var reservationIsValid = timeUntilExpiry > speakerReservationReuseMargin;

                    // Compares only the site of the two zones, while the next line compares the
                    // target IDs.
                    var reservationIsForSameZone = cachedZone.SiteId == proAudioTarget.UnderlyingProZone.SiteId;
                    var reservationIsForSameSpeaker = cachedSpeakerReservation.ProAudioTarget.Id == proAudioTarget.Id;

                    if (reservationIsValid && reservationIsForSameZone && reservationIsForSameSpeaker)
                    {
                        return cachedSpeakerReservation;
                    }

                    // The removal runs in the background without being awaited, so creating the
                    // new reservation does not wait for it.
                    ResetReservationOnDriverAsync(cachedSpeakerReservation).Track(Tracker.Instance, "Reset speaker reservation");
                    cachedSpeakerReservation = null;
                }

                cachedSpeakerReservation = await CreateReservationAsync(proAudioTarget);
                return cachedSpeakerReservation;
            }
            finally
            {
                reservationLock.Release();
            }
        }

        /// <summary>
        /// Turns the exception into the message sent through the error event; other exception types
        /// keep their own message, and only unexpected driver codes or statuses are also tracked.
        /// </summary>
        private async Task HandleAudioActionErrorAsync(Exception ex, IAudioTarget audioTarget)
        {
            var errorMessage = ex.Message;

            var trackError = false;

            if (ex is AampDriverResponseException adre)
            {
                switch (adre.StatusCode)
                {
                    case HttpStatusCode.NotFound:
                        // A 404 from the driver leads to dropping the cached reservation, so the
                        // next action creates a new one instead of reusing it.
                        await ClearCachedReservationAsync();
                        errorMessage = string.Format(Resources.AampDriverErrorHttpCode, adre.StatusCode);
                        break;

                    case HttpStatusCode.ServiceUnavailable:
                        errorMessage = Resources.AampDriverErrorHttpCode503;
                        break;

                    case HttpStatusCode.BadGateway:
                    case HttpStatusCode.GatewayTimeout:
                        errorMessage = Resources.AampServerNotAvailable;
                        break;

                    default:
                        trackError = true;
                        errorMessage = string.Format(Resources.AampDriverErrorHttpCode, adre.StatusCode);
                        break;
                }
            }
            else if (ex is DriverCommandException dce)
            {
                if (dce.ResponseStatus == ResponseStatus.RemoteServerUnavailable)
                {
                    errorMessage = Resources.RecordingServerNotAvailable;
                }
                else
                {
                    trackError = true;
                    errorMessage = string.Format(Resources.AampDriverError, dce.ResponseStatus);
                }
            }

            FireErrorOccurred(errorMessage, audioTarget);

            if (trackError)
            {
                Tracker.Instance.TrackError("Aamp Audio Action Error", ex);
            }
        }

        /// <summary>
        /// Drops the cached reservation under the same lock as GetSpeakerReservationAsync without
        /// removing it on the driver.
        /// </summary>
        private async Task ClearCachedReservationAsync()
        {
            await reservationLock.WaitAsync();
            cachedSpeakerReservation = null;
            reservationLock.Release();
        }
    }
}
