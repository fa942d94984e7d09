/*
 * Thread-safe map from a key to a list of distinct values, built on ConcurrentDictionary.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Telvonex.OptimizerCommon.Util.Data
{
    public class MultiMap<TKey, TValue>
    {
        private readonly ConcurrentDictionary<TKey, List<TValue>> map
            = new ConcurrentDictionary<TKey, List<TValue>>();

        public int Count => map.Count;

        public void Add(TKey key, TValue newValue)
        {
            // The first value for a key creates a new list; later values are appended only when
            // not already present, so adding A, B and A leaves [A, B].
            map.AddOrUpdate(key, new List<TValue> { newValue }, (k, v) =>
            {
                if (!v.Contains(newValue))
                {
                    return new List<TValue>(v) { newValue };
                }
                return v;
            });
        }

        public IEnumerable<TValue> GetValues(TKey key)
        {
            // Returns the stored list itself, not a copy; an unknown key gives an empty sequence.
            if (map.TryGetValue(key, out List<TValue> value))
            {
                return value;
            }
            return Enumerable.Empty<TValue>();
        }

        public IEnumerable<TValue> GetAndRemove(TKey key)
        {
            if (map.TryRemove(key, out List<TValue> value))
            {
                return value;
            }
            return Enumerable.Empty<TValue>();
        }

        public void Clear()
        {
            map.Clear();
        }

        public IEnumerable<TValue> GetAllValues()
        {
            // Flattens every list into a new list.
            return map.Values.SelectMany(v => v).ToList();
        }
    }
}
