/*
 * Deletes recording folders under the configured offload folder once their creation time plus the
 * retention days has passed, logging progress at debug level. Only folders whose names start with
 * the recording prefix are considered. Each deletion is tried on its own, so one locked folder
 * does not stop the rest. Any failure, whether for one folder or for the whole run, goes through a
 * shared static flag that reports a tracked error once per process.
 */
using System;
using System.IO;
using Telvonex.ApplicationTracking;
using Telvonex.BodyWornCamera;
using Telvonex.LoggerRegistryConfig;

namespace Telvonex.BodyWornCameraService.Transfer
{
    /// <summary>
    /// Cleanup of tranfered files.
    /// Removes recording folders older than the configured retention time.
    /// </summary>
    internal class FileRecordingCleanupService : IFileRecordingCleanupService
    {
        /// <summary>
        /// Static, so the once-only tracking holds across every instance in the process; nothing
        /// ever resets it.
        /// </summary>
        private static bool tracked;

        public void CleanUp(SystemSettings systemSettings)
        {
            try
            {
                Log.Debug("CleanupTransferedFiles started");
                // A null or empty offload folder skips the whole cleanup silently, without the
                // "does not exists" log.
                if (!string.IsNullOrEmpty(systemSettings.OffloadFolder))
                {
                    if (Directory.Exists(systemSettings.OffloadFolder))
                    {
                        var di = new DirectoryInfo(systemSettings.OffloadFolder);
                        // The prefix plus "*" pattern returns only top-level directories whose
                        // names begin with the prefix; nested folders are not searched.
                        var recordingFolders = di.GetDirectories(Constants.RecordingFolderPrefix + "*");

                        foreach (var recordingFolder in recordingFolders)
                        {
                            //if directory is older than offloadRetentionTimeDays remove directory
                            if (recordingFolder.CreationTime.AddDays(systemSettings.OffloadRetentionTimeDays) < DateTime.Now)
                            {
                                try
                                {
                                    // Recursive delete, so the folder goes together with its
                                    // contents. Example: with a retention of 7 days, a folder
                                    // created 8 days ago has creation plus 7 days one day before
                                    // now and is removed, while one created 6 days ago is kept.
                                    Directory.Delete(recordingFolder.FullName, true);
                                }
                                catch (Exception ex)
                                {
                                    Log.Debug("Could not delete recording folder " + recordingFolder.FullName + ": " + ex.Message);
                                    TrackErrorOnce(ex);
                                }
                            }
                        }
                    }
                    else
                    {
                        Log.Debug("Transfer file directory does not exists");
                    }
                }
                Log.Debug("CleanupTransferedFiles finished");
            }
            catch (Exception e)
            {
                // Catches failures outside the per-folder deletes, such as enumeration errors,
                // which end the run early.
                Log.Debug("Error when cleaning up transferred files: " + e.Message);
                TrackErrorOnce(e);
            }

        }

        /// <summary>
        /// Only the first cleanup failure of the process is tracked, so a folder that can never be
        /// deleted is not reported on every daily run.
        /// </summary>
        private static void TrackErrorOnce(Exception e)
        {
            if (!tracked)
            {
                TrackerFactory.Instance.TrackError("Error when cleaning up transferred files", e);
                tracked = true;
            }
        }
    }
}
