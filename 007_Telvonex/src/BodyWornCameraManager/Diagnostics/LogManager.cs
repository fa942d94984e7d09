/*
 * Saves the log files of the manager and of the service as one zip archive in a place the user
 * picks.
 */
using System;
using System.IO;
using Telvonex.LoggerRegistryConfig;
using Telvonex.OptimizerCommon.Util;

namespace Telvonex.BodyWornCameraManager.Diagnostics
{
    public class LogManager
    {
        /// <summary>
        /// Copies the log folder's files (the folder of this program's log file) to a temporary
        /// folder, zips that folder where the user picks and shows the archive.
        /// </summary>
        public void SaveLogs()
        {
            var logFolder = new DirectoryInfo(Path.GetDirectoryName(Log.Settings.LogFile));
            var name = "BodyWornLogs_" + DateTime.Now.ToString("yyyyMMdd_HHmmss");
            var tempFolder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), name));

            try
            {
                if (logFolder.Exists)
                {
                    foreach (var file in logFolder.GetFiles())
                    {
                        file.CopyTo(Path.Combine(tempFolder.FullName, file.Name));
                    }
                }

                var archive = ArchiveCreator.CreateAsync(tempFolder, name, true).GetAwaiter().GetResult();
                if (archive != null)
                {
                    Log.Info("Logs saved to " + archive.FullName);
                }
            }
            finally
            {
                tempFolder.Delete(true);
            }
        }
    }
}
