/*
 * A typed client for a remote audio management API. Each call returns an AampApiResult, which is
 * generic when it carries a payload, and the calls cover targets, audio files, server info, audio
 * sessions and clip playback. Live audio goes through an AudioSessionDto, such as the one returned
 * by CreateAudioSessionAsync or GetAudioSessionByIdAsync. CreateAudioStreamingClient turns that
 * session into an IAudioStreamingClient, which has a start call and a per-frame send.
 */
using Telvonex.OptimizerCommon.Services.SpeakerManager.Pro.AampApiService.Json;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Telvonex.OptimizerCommon.Services.SpeakerManager.Pro.AampApiService
{
    public interface IAampApiService
    {
        Task<AampApiResult<List<TargetDto>>> GetAllTargetsAsync(CancellationToken ct = default);
        Task<AampApiResult<TargetDto>> GetTargetByIdAsync(string targetId, CancellationToken ct = default);

        Task<AampApiResult<List<AudioFileDto>>> GetAllAudioFilesAsync(CancellationToken ct = default);
        Task<AampApiResult<AudioFileDto>> GetAudioFileByIdAsync(string audioFileId, CancellationToken ct = default);

        Task<AampApiResult<ServerInfoDto>> GetServerInfoAsync(CancellationToken ct = default);

        Task<AampApiResult<List<AudioSessionDto>>> GetAllAudioSessionsAsync(CancellationToken ct = default);
        Task<AampApiResult<AudioSessionDto>> CreateAudioSessionAsync(CreateAudioSessionDto audioSession, CancellationToken ct = default);
        Task<AampApiResult<AudioSessionDto>> GetAudioSessionByIdAsync(string audioSessionId, CancellationToken ct = default);
        Task<AampApiResult> DeleteAudioSessionAsync(string audioSessionId, CancellationToken ct = default);

        /// <summary>
        /// Plays one audio file on a list of target ids, with the priority passed as a string.
        /// </summary>
        Task<AampApiResult> PlayAudioClipAsync(List<string> targetIds, string audioFileId, string priority, CancellationToken ct = default);

        /// <summary>
        /// Synchronous, unlike the other calls. The returned client is IDisposable.
        /// </summary>
        IAudioStreamingClient CreateAudioStreamingClient(AudioSessionDto audioSessionDto, CancellationToken ct = default);
    }

    public interface IAudioStreamingClient : IDisposable
    {
        Task StartStreamingAsync(CancellationToken ct = default);
        Task SendAudioFrameAsync(byte[] data, CancellationToken ct = default);
    }

    public enum AampApiErrorType
    {
        Certificate,
        NoConnection,
        HttpErrorStatus
    }
}
