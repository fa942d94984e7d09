// Stand-in for the VMS SDK (VideoOS.*), the host that is not served: only the members the project calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace VideoOS.Platform.StandIn
{
    /// <summary>
    /// The metadata the recording server holds for each device, in time order, and the live
    /// listeners of each device. Not an SDK type: the device side (the driver) records into it.
    /// </summary>
    internal static class MetadataRecording
    {
        private static readonly Dictionary<Guid, SortedList<DateTime, string>> Recordings = new Dictionary<Guid, SortedList<DateTime, string>>();

        public static event Action<Guid, DateTime, string> Recorded;

        public static void Record(Guid deviceId, DateTime utcTime, string metadata)
        {
            lock (Recordings)
            {
                if (!Recordings.TryGetValue(deviceId, out var list))
                {
                    Recordings[deviceId] = list = new SortedList<DateTime, string>();
                }

                list[utcTime] = metadata;
            }

            Recorded?.Invoke(deviceId, utcTime, metadata);
        }

        public static List<KeyValuePair<DateTime, string>> Of(Guid deviceId)
        {
            lock (Recordings)
            {
                return Recordings.TryGetValue(deviceId, out var list) ? list.ToList() : new List<KeyValuePair<DateTime, string>>();
            }
        }
    }
}
