/*
 * Rewrites a value so that its first character is upper case and the rest are lower case.
 */
namespace Telvonex.OptimizerCommon.Metadata.Data
{
    public class SentenceCaseFilterValueConverter : IFilterValueConverter
    {
        public string GetValue(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }

            // For example, "hELLO" gives "Hello". Null or empty input gives an empty string.
            return value.Substring(0, 1).ToUpper() + value.Substring(1, value.Length - 1).ToLower();
        }
    }
}
