// Stand-in for the VMS SDK (VideoOS.*), the host that is not served: one property condition of an item filter.
using System.Linq;

namespace VideoOS.ConfigurationAPI
{
    public class PropertyFilter
    {
        public PropertyFilter(string key, Operator op, string value)
        {
            Key = key;
            Operator = op;
            Value = value;
        }

        public string Key { get; }

        public Operator Operator { get; }

        public string Value { get; }

        internal bool Matches(ConfigurationItem item)
        {
            var value = item.Properties?.FirstOrDefault(p => p.Key == Key)?.Value;
            return Operator == Operator.Equals ? value == Value : value != Value;
        }
    }
}
