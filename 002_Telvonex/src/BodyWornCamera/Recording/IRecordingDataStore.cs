/*
 * Contract for storing recordings. It lists, creates, checks and loads recordings by id, and adds
 * media clips to them. It finds a clip by source, time and media type, and marks clips complete or
 * sets their status per media type. It also deletes a recording or its media data and purges
 * completed data.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Telvonex.BodyWornCamera.Recording
{
    public interface IRecordingDataStore
    {
        IEnumerable<RecordingId> GetAllRecordings();

        Task<RecordingId> CreateAsync(RecordingId id, RecordingInfo info, bool isCorrupt = false, IList<MediaClip> mediaClipList = null, CancellationToken ct = default(CancellationToken));

        bool Exists(RecordingId id);

        Task<RecordingData> AddMediaClipAsync(RecordingId id, MediaClip clip);

        MediaClip FindMediaClip(SourceId sourceId, System.DateTime time, MediaTypeFlag mediaType);

        RecordingData Load(RecordingId id);

        void SetComplete(MediaClip mediaClip);

        void SetStatus(MediaClip mediaClip, MediaTypeFlag mediaType, MediaStatus status);
        
        void DeleteMediaData(RecordingId id);

        void DeleteRecording(RecordingId id);

        void PurgeCompleteMediaData(RecordingId id);

        void PurgeCompleteRecordings();
    }
}
