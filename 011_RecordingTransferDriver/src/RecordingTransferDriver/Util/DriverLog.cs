using System;
using Telvonex.LoggerRegistryConfig;

namespace RecordingTransferDriver.Util
{
    /// <summary>
    /// The driver's log lines, written to the application log (Log); a playback's state is
    /// appended to the lines that name one.
    /// </summary>
    internal static class DriverLog
    {
        public static void Debug(string message)
        {
            Log.Debug(message);
        }

        public static void Debug(string message, PlaybackData playbackData)
        {
            Log.Debug(message + playbackData);
        }

        public static void Error(string message)
        {
            Log.Error(message);
        }

        public static void Error(string message, Exception exception)
        {
            Log.Error(message, exception);
        }

        public static void Error(string message, PlaybackData playbackData)
        {
            Log.Error(message + playbackData);
        }
    }
}
