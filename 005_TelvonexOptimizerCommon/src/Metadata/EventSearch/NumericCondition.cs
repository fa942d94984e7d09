/*
 * Tests whether an item list holds a named numeric item whose value lies within a closed range.
 */
using System;
using System.Globalization;
using System.Linq;

namespace Telvonex.OptimizerCommon.Metadata.EventSearch
{
    public class NumericCondition : ICondition
    {
        public NumericCondition(string name, double lowerLimit, double upperLimit)
        {
            Name = name;
            LowerLimit = lowerLimit;
            UpperLimit = upperLimit;
        }

        public string Name { get; }
        public double LowerLimit { get; }
        public double UpperLimit { get; }

        public bool MatchAny(SimpleItemList itemHolder)
        {
            if (itemHolder != null)
            {
                // A null holder never matches.
                foreach (SimpleItem item in itemHolder.Items)
                {
                    // Items whose value fails invariant-culture parsing are skipped, not treated
                    // as a failure.
                    if (item.Name == Name && Double.TryParse(item.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out double value))
                    {
                        // Both bounds are inclusive. With limits 10 and 20, "20" matches and
                        // "20.5" does not.
                        if (value >= LowerLimit && value <= UpperLimit)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }
    }
}
