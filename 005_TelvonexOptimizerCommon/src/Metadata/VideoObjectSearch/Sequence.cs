/*
 * Stores items in time order as whole-millisecond offsets from a fixed start time, in a sorted
 * dictionary serialized with the start. Items are added by absolute time and looked up by time
 * window or by value. Two sequences merge into one that starts at the earlier start time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Telvonex.OptimizerCommon.Persistence.Json;
using Newtonsoft.Json;

namespace Telvonex.OptimizerCommon.Metadata.VideoObjectSearch
{
    [DataContract]
    [System.ComponentModel.Localizable(false)]
    public class Sequence<T>
    {
        [DataMember(Name = "Items")]
        private readonly SortedDictionary<int, T> items;

        public Sequence(DateTime startTime)
        {
            items = new SortedDictionary<int, T>();
            StartTime = startTime;
        }

        [JsonConstructor]
        public Sequence(SortedDictionary<int, T> items, DateTime startTime)
        {
            this.items = items;
            StartTime = startTime;
        }

        [DataMember(Name = "Start")]
        public DateTime StartTime { get; }

        /// <summary>
        /// Adds the offset of the last key to the start; on an empty sequence Last throws.
        /// </summary>
        public DateTime EndTime => StartTime.AddMilliseconds(items.Keys.Last());

        public static Sequence<T> operator +(Sequence<T> s1, Sequence<T> s2)
        {
            // Both starts must share one DateTimeKind, which also becomes the kind of the merged
            // start.
            if (s1.StartTime.Kind != s2.StartTime.Kind)
            {
                throw new ArgumentException("Mixing different DateTimeKind is not supported");
            }
            var s = new Sequence<T>(new DateTime(Math.Min(s1.StartTime.Ticks, s2.StartTime.Ticks), s1.StartTime.Kind));
            // Each item is re-keyed against the merged start. With starts 10:00:00 and 10:00:02,
            // s2's offset 500 becomes 2500. An s2 item replaces an s1 item at the same offset.
            foreach (var item in s1.items)
            {
                s.Add(s1.StartTime.AddMilliseconds(item.Key), item.Value);
            }
            foreach (var item in s2.items)
            {
                s.Add(s2.StartTime.AddMilliseconds(item.Key), item.Value);
            }
            return s;
        }

        public IEnumerable<T> GetEnumerable()
        {
            return items.Values;
        }

        public void Add(DateTime timeUtc, T item)
        {
            items[GetOffsetInMilliseconds(timeUtc)] = item;
        }

        public DateTime GetTime(T item)
        {
            // Scans in key order using Equals and returns the time of the earliest match. It
            // throws KeyNotFoundException if there is none.
            var matches = items.Where(i => i.Value.Equals(item)).Take(1).ToList();
            if (matches.Count > 0)
            {
                return StartTime.AddMilliseconds(matches[0].Key);
            }
            throw new KeyNotFoundException("Item was not found");
        }

        public T GetFirstOrDefaultFromTime(DateTime fromUtcTime, TimeSpan maxDiff)
        {
            var fromTimeOffsetMs = GetOffsetInMilliseconds(fromUtcTime);
            // If no item lies at or after the time, FirstOrDefault yields a default pair, and its
            // default value fails the check below.
            var kvp = items.FirstOrDefault(b => b.Key >= fromTimeOffsetMs);
            // Returns default when nothing follows or the next item is too late. From offset 1000
            // with maxDiff 100 ms, an item at 1200 is rejected.
            if (EqualityComparer<T>.Default.Equals(kvp.Value, default(T)) ||
                (kvp.Key - fromTimeOffsetMs) > maxDiff.TotalMilliseconds)
            {
                return default(T);
            }
            return kvp.Value;
        }

        private int GetOffsetInMilliseconds(DateTime timeUtc)
        {
            // Truncates toward zero to whole milliseconds; times before StartTime give negative
            // keys.
            return (int)(timeUtc - StartTime).TotalMilliseconds;
        }
    }
}
