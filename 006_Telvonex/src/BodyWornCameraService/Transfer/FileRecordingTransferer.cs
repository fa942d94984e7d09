/*
 * Moves recording files into a per-recording folder on disk instead of handing them to a driver,
 * and writes bookmark text beside them. TransferMediaClipAsync loads the recording from the data
 * store and picks the clip by media type and start time. It moves the clip's file into
 * "<location>\<prefix><recordingId>" under a numbered name chosen by media file type, then marks
 * the clip complete in the store. Source readiness and activation always report true because no
 * device is involved. Metadata goes through the bookmark service into its own numbered file in the
 * same folder.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Telvonex.BodyWornCamera;
using Telvonex.BodyWornCamera.Recording;
using Telvonex.BodyWornCamera.Util;
using Telvonex.BodyWornCameraService.Management;
using Telvonex.LoggerRegistryConfig;

namespace Telvonex.BodyWornCameraService.Transfer
{
    /// <summary>
    /// File transfer of recordings
    /// Currently used for file jobs only.
    /// </summary>
    // ReSharper disable once InconsistentNaming
    internal class FileRecordingTransferer : IRecordingTransferer
    {
        private readonly IRecordingDataStore recordingDataStore;
        /// <summary>
        /// Root directory under which each recording gets its own folder; paths are joined with a
        /// backslash.
        /// </summary>
        private readonly string fileStoreLocation;

        public FileRecordingTransferer(IRecordingDataStore recordingDataStore, string fileStoreLocation)
        {
            this.recordingDataStore = recordingDataStore;
            this.fileStoreLocation = fileStoreLocation;
        }

        Task<bool> IRecordingTransferer.IsSourceReadyAsync(SourceId sourceId, CancellationToken ct)
        {
            return Task.FromResult(true);
        }

        public Task<bool> TryActivateSourceAsync(SourceId sourceId, CancellationToken ct = default(CancellationToken))
        {
            return Task.FromResult(true); //Do nothing
        }

        public async Task TransferMediaClipAsync(SourceId sourceId, RecordingId recordingId, DateTime startTime, MediaTypeFlag mediaTypes, CancellationToken ct)
        {
            var recordingData = this.recordingDataStore.Load(recordingId);

            MediaClip mediaClip = recordingData.GetMediaClip(mediaTypes, startTime);

            // A missing clip is logged and raised as a RecordingTransfererException with the
            // default error type.
            if (mediaClip == null)     // can be null
            {
                Log.Error("Media clip not found: " + startTime.ToLogFormat() + " " + $"(source: {sourceId} MediaType: {mediaTypes})");
                throw new RecordingTransfererException("Media clip not found");
            }
            else
            {
                Log.Debug($"Found media clip to transfer to file at {startTime.ToLogFormat()}: {mediaClip}");
            }

            // A clip already marked complete is skipped without error, so a repeated call moves
            // nothing.
            if (mediaClip.IsComplete)
            {
                //This should not happen...
                Log.Debug("Recording file already transferred to file: " + mediaClip + ". ");
                return;
            }

            // The store is marked complete only after the move returns; if the move throws, the
            // clip stays incomplete.
            await WriteMediaFileAsync(recordingId, mediaClip);
            this.recordingDataStore.SetComplete(mediaClip);
        }

        public Task WriteMetadataAsync(SourceId sourceId, RecordingId recordingId, SystemMode systemMode, DateTime startTime, DateTime stopTime, PropertyCollection propertyCollection)
        {
            WriteMetadataToFile(recordingId, systemMode, propertyCollection);
            return Task.CompletedTask;
        }

        private Task WriteMediaFileAsync(RecordingId recordingId, MediaClip mediaClip)
        {
            // The move runs inside a started task, and exceptions thrown there, including the
            // unsupported type, surface when the task is awaited.
            return Task.Factory.StartNew(() =>
            {

                var folder = fileStoreLocation + "\\" + Constants.RecordingFolderPrefix + recordingId;
                InitDataLocation(folder);

                string targetFile;
                if (mediaClip.MediaFileType == MediaFileType.MatroskaFile)
                {
                    // Matroska files become VideoFile_n.mkv and metadata XML becomes
                    // Metadata_n.dat; any other type throws before anything is moved.
                    targetFile = GetUniqueMediaFileName(folder, "VideoFile", "mkv");
                }
                else if (mediaClip.MediaFileType == MediaFileType.MetadataXml)
                {
                    targetFile = GetUniqueMediaFileName(folder, "Metadata", "dat");
                }
                else
                {
                    throw new RecordingTransfererException("Unsupported recording file type");
                }

                // After the move the file is no longer at the clip's original location.
                File.Move(mediaClip.FileLocation, targetFile);

            }, TaskCreationOptions.None);
        }

        private void WriteMetadataToFile(RecordingId recordingId, SystemMode systemMode, PropertyCollection propertyCollection)
        {
            var folder = fileStoreLocation + "\\" + Constants.RecordingFolderPrefix + recordingId;
            InitDataLocation(folder);
            var targetFile = GetUniqueMediaFileName(folder, "Bookmark", "dat");

            IBookmarkService bsm = new BookmarkService(systemMode);
            // The unique-name lookup has already picked an unused name, so this write creates a
            // new file rather than replacing one.
            File.WriteAllText(targetFile, bsm.CreateBookmarkText(propertyCollection));
        }

        /// <summary>
        /// Probes indexes from 0 upward until a name is free, so the first file gets Prefix_0.ext.
        /// Example: if VideoFile_0.mkv and VideoFile_1.mkv exist, the result is
        /// folder\VideoFile_2.mkv.
        /// </summary>
        private string GetUniqueMediaFileName(string folder, string filePrefix, string fileExtension)
        {
            int i = 0;
            while (File.Exists(folder + "\\" + GetMediaFileName(filePrefix, i, fileExtension)))
            {
                i++;
            }

            return folder + "\\" + GetMediaFileName(filePrefix, i, fileExtension);
        }

        private string GetMediaFileName(string filePrefix, int index, string fileExtension)
        {
            return $"{filePrefix}_{index}.{fileExtension}";
        }

        private void InitDataLocation(string path)
        {
            // CreateDirectory also creates any missing parent folders.
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
        }
    }
}
