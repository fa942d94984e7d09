/*
 * Tests whether a data item with a given name starts with, or when PartialMatch is set merely
 * contains, any of several values. Comparison is ordinal, optionally ignoring case; the item name
 * itself must match exactly.
 */
using System;
using System.Collections.Generic;

namespace Telvonex.OptimizerCommon.Metadata.EventSearch
{
    public class StringCondition : ICondition
    {
        /// <summary>
        /// Wraps the single value in a one-element list.
        /// </summary>
        public StringCondition(string name, string value, bool partialMatch = false, bool ignoreCase = false) : this(name, new List<string> { value }, partialMatch, ignoreCase) { }

        public StringCondition(string name, List<string> valueList, bool partialMatch = false, bool ignoreCase = false)
        {
            Name = name;
            Value = valueList;
            PartialMatch = partialMatch;
            IgnoreCase = ignoreCase;
        }

        public string Name { get; }

        public List<string> Value { get; }

        public bool PartialMatch { get; }

        public bool IgnoreCase { get; }

        /// <summary>
        /// A null holder gives false. Every item with the wanted name is tried against every value,
        /// and the first hit returns true at once.
        /// </summary>
        public bool MatchAny(SimpleItemList itemHolder)
        {
            if (itemHolder != null)
            {
                foreach (SimpleItem simpleItem in itemHolder.Items)
                {
                    if (simpleItem.Name == Name)
                    {
                        StringComparison comparison = IgnoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
                        foreach (string value in Value)
                        {
                            // Example: value "ABC" in item value "XABC" gives index 1, which
                            // matches only when PartialMatch is set; in "ABCX" it gives 0, a
                            // prefix match that always counts.
                            int i = simpleItem.Value.IndexOf(value, comparison);
                            if (i == 0)
                            {
                                return true;
                            }
                            if (PartialMatch && i >= 0)
                            {
                                return true;
                            }
                        }
                    }
                }
            }

            return false;
        }
    }
}
