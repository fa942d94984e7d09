/*
 * Stores each recording as one XML file, named after its id token, in the given folder and
 * serializes it with DataContractSerializer. Updates go through Change, which reads the file,
 * applies a delegate and writes it back under one static lock, so every instance in the process
 * takes turns on the files. Reads and writes retry on IOException. FindMediaClip and the purge
 * methods load every file the folder lists, so their cost grows with the number of recordings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;

namespace Telvonex.BodyWornCamera.Recording
{
    /// <summary>
    /// Keeps each recording, with its media clips and their transfer status, in its own XML file
    /// (&lt;id&gt;.xml) in a folder that the service and the driver share. Every change reads, changes
    /// and writes the file under a lock; a file another process holds is retried for a while.
    /// </summary>
    public class LocalRecordingDataStore : IRecordingDataStore
    {
        private const string FileExtension = ".xml";
        /// <summary>
        /// Up to 20 attempts with 100 ms between them, so a busy file is waited on for about 1.9
        /// seconds before the last IOException escapes.
        /// </summary>
        private const int FileRetries = 20;
        private static readonly TimeSpan FileRetryDelay = TimeSpan.FromMilliseconds(100);
        /// <summary>
        /// Static, so it guards the files across all instances in this process; it does not hold
        /// off other processes, which only the retries in Retry deal with.
        /// </summary>
        private static readonly object FileLock = new object();
        private static readonly DataContractSerializer Serializer = new DataContractSerializer(typeof(RecordingData));

        private readonly string directory;

        public LocalRecordingDataStore(string directory)
        {
            this.directory = directory;
        }

        public IEnumerable<RecordingId> GetAllRecordings()
        {
            // A missing folder means no recordings yet rather than an error; CreateAsync creates
            // the folder on first use.
            if (!Directory.Exists(directory))
            {
                return Enumerable.Empty<RecordingId>();
            }

            // Ids come from the file names alone and no file is opened here; ToList builds the
            // list at once, before any later deletes.
            return Directory.GetFiles(directory, "*" + FileExtension)
                .Select(file => new RecordingId(Path.GetFileNameWithoutExtension(file)))
                .ToList();
        }

        public Task<RecordingId> CreateAsync(RecordingId id, RecordingInfo info, bool isCorrupt = false, IList<MediaClip> mediaClipList = null, CancellationToken ct = default(CancellationToken))
        {
            return Task.Run(() =>
            {
                // Creating the folder is left outside the lock because the call does nothing when
                // the folder already exists.
                Directory.CreateDirectory(directory);
                lock (FileLock)
                {
                    // Write opens with FileMode.Create, so creating an id that already has a file
                    // replaces its earlier clips and statuses.
                    Write(new RecordingData(id, info, mediaClipList ?? new List<MediaClip>(), isCorrupt));
                }

                return id;
            }, ct);
        }

        public bool Exists(RecordingId id)
        {
            return File.Exists(GetFile(id));
        }

        public Task<RecordingData> AddMediaClipAsync(RecordingId id, MediaClip clip)
        {
            // The delegate runs on a worker thread inside Change's lock; the task's result is the
            // data as written.
            return Task.Run(() => Change(id, data =>
            {
                // Remove then Add replaces an equal clip, and MediaClip equality ignores status,
                // so re-adding a clip puts the new instance's statuses in the file and moves the
                // clip to the end of the list.
                data.MediaClipList.Remove(clip);
                data.MediaClipList.Add(clip);
            }));
        }

        public MediaClip FindMediaClip(SourceId sourceId, DateTime time, MediaTypeFlag mediaType)
        {
            // Loads the recordings in file-listing order and returns the first non-null clip that
            // GetMediaClip gives for the source, type and time; null when none matches.
            return GetAllRecordings()
                .Select(Load)
                .Where(data => data.RecordingInfo.SourceId == sourceId)
                .Select(data => data.GetMediaClip(mediaType, time))
                .FirstOrDefault(clip => clip != null);
        }

        public RecordingData Load(RecordingId id)
        {
            // The lock keeps a read from seeing a file that a Write in this process has only
            // partly written.
            lock (FileLock)
            {
                return Read(id);
            }
        }

        public void SetComplete(MediaClip mediaClip)
        {
            SetStatus(mediaClip, MediaTypeFlag.All, MediaStatus.Complete);
        }

        public void SetStatus(MediaClip mediaClip, MediaTypeFlag mediaType, MediaStatus status)
        {
            Change(mediaClip.RecordingId, data =>
            {
                // The clip is looked up by equality, so the caller's instance may carry stale
                // statuses; if no clip matches, the exception leaves the file unwritten.
                var storedClip = data.MediaClipList.FirstOrDefault(clip => clip.Equals(mediaClip))
                    ?? throw new InvalidOperationException("No such media clip: " + mediaClip);
                storedClip.SetStatus(mediaType, status);
                // The caller's instance is updated as well, so it shows the stored status without
                // a reload.
                mediaClip.SetStatus(mediaType, status);
            });
        }

        /// <summary>
        /// Deletes the media files of all the recording's clips.
        /// </summary>
        public void DeleteMediaData(RecordingId id)
        {
            // Load takes and releases the lock; the file deletions run outside it.
            foreach (var clip in Load(id).MediaClipList)
            {
                DeleteFile(clip.FileLocation);
            }
        }

        public void DeleteRecording(RecordingId id)
        {
            lock (FileLock)
            {
                // Only the XML file is removed; the clips' media files stay unless DeleteMediaData
                // ran first.
                File.Delete(GetFile(id));
            }
        }

        /// <summary>
        /// Deletes the media files of the recording's complete clips.
        /// </summary>
        public void PurgeCompleteMediaData(RecordingId id)
        {
            foreach (var clip in Load(id).MediaClipList.Where(clip => clip.IsComplete))
            {
                DeleteFile(clip.FileLocation);
            }
        }

        /// <summary>
        /// Deletes the recordings whose clips are all complete, with their media files.
        /// </summary>
        public void PurgeCompleteRecordings()
        {
            foreach (var id in GetAllRecordings())
            {
                var data = Load(id);
                // A recording with no clips passes All and is deleted as well.
                if (data.MediaClipList.All(clip => clip.IsComplete))
                {
                    // Media goes first because DeleteMediaData reads the XML file to learn which
                    // files to delete.
                    DeleteMediaData(id);
                    DeleteRecording(id);
                }
            }
        }

        private static void DeleteFile(string file)
        {
            // Empty locations and files that are already gone are skipped, so purging twice does
            // no harm.
            if (!string.IsNullOrEmpty(file) && File.Exists(file))
            {
                File.Delete(file);
            }
        }

        private string GetFile(RecordingId id)
        {
            return directory + @"\" + id.Token + FileExtension;
        }

        /// <summary>
        /// Read, change and write all happen under the one lock, so two updates to the same
        /// recording in this process cannot interleave and lose each other's change.
        /// </summary>
        private RecordingData Change(RecordingId id, Action<RecordingData> change)
        {
            lock (FileLock)
            {
                var data = Read(id);
                change(data);
                Write(data);
                return data;
            }
        }

        private RecordingData Read(RecordingId id)
        {
            return Retry(() =>
            {
                // FileShare.Read lets other readers open the file but fails while a writer holds
                // it, and Retry waits that out.
                using (var stream = new FileStream(GetFile(id), FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    return (RecordingData)Serializer.ReadObject(stream);
                }
            });
        }

        private void Write(RecordingData data)
        {
            Retry(() =>
            {
                // FileMode.Create truncates an existing file, and FileShare.None keeps others out
                // until the whole XML is written.
                using (var stream = new FileStream(GetFile(data.Id), FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    Serializer.WriteObject(stream, data);
                }

                // The value is returned only to fit Retry's Func signature.
                return data;
            });
        }

        private static T Retry<T>(Func<T> fileAction)
        {
            // Attempts run from 1 to 20, and the filter lets the IOException from attempt 20
            // propagate; FileNotFoundException and DirectoryNotFoundException propagate at once,
            // and exceptions that are not IOExceptions are never retried.
            for (var attempt = 1; ; attempt++)
            {
                try
                {
                    return fileAction();
                }
                catch (IOException ex) when (attempt < FileRetries && !(ex is FileNotFoundException) && !(ex is DirectoryNotFoundException))
                {
                    Thread.Sleep(FileRetryDelay);
                }
            }
        }
    }
}
