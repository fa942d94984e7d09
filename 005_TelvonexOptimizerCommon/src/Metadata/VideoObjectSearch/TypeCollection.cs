/*
 * Tallies guesses of an enum type by summing the likelihood reported for each value, then picks
 * the value with the highest total.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;

namespace Telvonex.OptimizerCommon.Metadata.VideoObjectSearch
{
    internal class TypeCollection<T> where T : Enum
    {
        public ReadOnlyDictionary<T, double> TypeMap => new ReadOnlyDictionary<T, double>(typeMap);

        public int TypeCount { get; private set; }

        private Dictionary<T, double> typeMap = new Dictionary<T, double>();

        public void Add(T value, double likelihood)
        {
            if (!typeMap.ContainsKey(value))
            {
                typeMap[value] = 0;
            }
            typeMap[value] += likelihood;
            // Counts calls, not distinct values, so this becomes the divisor that turns a summed
            // likelihood into an average.
            TypeCount++;
        }

        public bool Any(Func<T, bool> predicate)
        {
            return typeMap.Keys.Any(predicate);
        }

        public T GetBestGuess(out double likelihood)
        {
            likelihood = 0;
            if (TypeCount > 0)
            {
                // Example: Car 0.8, Car 0.6 and Truck 0.9 give Car 1.4 over 3 calls, so Car is
                // returned with likelihood about 0.47. With no calls, default and 0 are returned.
                var ordered = typeMap.OrderByDescending(c => c.Value);
                var bestGuess = ordered.FirstOrDefault();
                likelihood = bestGuess.Value / TypeCount;
                return bestGuess.Key;
            }
            return default;
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            foreach (var item in typeMap)
            {
                sb.AppendLine($"{item.Key}: {item.Value}");
            }
            return sb.ToString();
        }
    }
}
