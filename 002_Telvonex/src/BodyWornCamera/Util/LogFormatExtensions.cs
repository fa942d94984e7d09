using System;
using System.Globalization;

namespace Telvonex.BodyWornCamera.Util
{
    /// <summary>
    /// The way times and durations are written in log lines.
    /// </summary>
    public static class LogFormatExtensions
    {
        public static string ToLogFormat(this DateTime dateTime)
        {
            return dateTime.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture) + (dateTime.Kind == DateTimeKind.Utc ? " UTC" : string.Empty);
        }

        public static string ToLogFormat(this TimeSpan timeSpan)
        {
            return timeSpan.ToString(@"d\.hh\:mm\:ss\.fff", CultureInfo.InvariantCulture);
        }
    }
}
