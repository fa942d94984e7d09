/*
 * A disposable client for audio targets. It lists all targets or only those linked to a camera,
 * lists a target's clips, plays a clip and runs talk. Outgoing audio level and action errors are
 * reported through events. An IAudioTarget groups speaker and camera FQIDs under a string id.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using VideoOS.Platform;
using VideoOS.Platform.Data;

namespace Telvonex.OptimizerCommon.Services.SpeakerManager
{
    /// <summary>
    /// Nothing is 0, so a default ErrorTypes value is Nothing.
    /// </summary>
    public enum ErrorTypes
    {
        Nothing,
        Disconnected,
        AccessDenied,
        Error,
        OutgoingAudioError
    }

    public interface IAudioTargetClient : IDisposable
    {
        event OutgoingSpeakerController.OutgoingAudioMeterEventHandler OnAudioMeterChanged;
        event EventHandler<AudioActionErrorEventArgs> OnAudioActionError;

        IList<IAudioTarget> GetAllAudioTargets();
        IList<IAudioTarget> GetAudioTargetsForCamera(Guid cameraObjectId);
        Task<IList<IAudioTargetClip>> ListMediaClipsAsync(IAudioTarget audioTarget, CancellationToken ct = default);
        Task StartAudioClipAsync(IAudioTarget audioTarget, IAudioTargetClip clip);
        /// <summary>
        /// This method has no default token, unlike ListMediaClipsAsync, so every caller must pass
        /// one.
        /// </summary>
        Task TalkAsync(IAudioTarget audioTarget, CancellationToken cancellationToken);
    }

    public interface IAudioTargetClip
    {
        string Name { get; }
        string ClipId { get; }
    }

    public interface IAudioTarget
    {
        string Id { get; }
        string Name { get; }
        List<FQID> Speakers { get; }
        List<FQID> Cameras { get; }

        bool IsAccessible { get; }
        bool IsStandalone { get; }
        bool ShowInSidePanel { get; }
    }
}
