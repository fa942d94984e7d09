// Stand-in for the MediaInfo wrapper library (MediaInfo.MediaInfoWrapper, not served): only the members the project calls.
using System;
using System.Diagnostics;
using System.IO;

namespace MediaInfo
{
    /// <summary>
    /// Reads a media file's properties with the mediainfo program (Debian package mediainfo).
    /// Success is false when the program is missing or cannot read the file.
    /// </summary>
    public class MediaInfoWrapper
    {
        public MediaInfoWrapper(string filePath, object logger)
        {
            try
            {
                // The program sees the file system's own paths: a Windows-style path (which MONO_IOMAP maps for this process) is given with '/'.
                var path = Path.DirectorySeparatorChar == '/' ? filePath.Replace('\\', '/') : filePath;
                var info = new ProcessStartInfo("mediainfo", "\"--Inform=Audio;%Channels%\\n\" \"" + path + "\"")
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    CreateNoWindow = true
                };
                using (var process = Process.Start(info))
                {
                    var output = process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                    Success = process.ExitCode == 0;
                    foreach (var line in output.Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        if (int.TryParse(line.Trim(), out var channels))
                        {
                            AudioChannels = Math.Max(AudioChannels, channels);
                        }
                    }
                }
            }
            catch (Exception)
            {
                Success = false;
            }
        }

        public bool Success { get; }

        public int AudioChannels { get; }
    }
}
