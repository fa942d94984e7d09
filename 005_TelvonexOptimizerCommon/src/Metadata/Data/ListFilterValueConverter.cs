/*
 * Maps a filter value to its display text through a fixed lookup table supplied by the caller.
 */
using System.Collections.Generic;

namespace Telvonex.OptimizerCommon.Metadata.Data
{
    public class ListFilterValueConverter : IFilterValueConverter
    {
        public ListFilterValueConverter(Dictionary<string, string> valueList)
        {
            this.valueList = valueList;
        }

        public string GetValue(string value)
        {
            if (valueList.ContainsKey(value))
            {
                return valueList[value];
            }
            else
            {
                // Values missing from the table come back as an empty string rather than the
                // input.
                return string.Empty;
            }
        }

        readonly Dictionary<string, string> valueList;
    }
}
