/*
 * Scales a numeric filter value by a fixed factor and formats it for display in another unit.
 * ConvertFromDisplayValue reverses that scaling.
 */
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Xml.Serialization;

namespace Telvonex.OptimizerCommon.Metadata.Data
{
    [Localizable(false)]
    public class UnitConverter : IFilterValueConverter
    {
        public UnitConverter(string displayUnit, double conversionFactor, double decimals = 0)
        {
            DisplayUnit = displayUnit;
            this.conversionFactor = conversionFactor;
            this.decimals = decimals;
        }

        public string DisplayUnit { get; }

        public string GetValue(string value)
        {
            if (double.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out double d))
            {
                // Input is parsed with the invariant culture, but the output uses the current
                // culture. The decimals value builds the format string: with factor 1000 and
                // decimals 2, "1.5" becomes "1500.00".
                return (d * conversionFactor).ToString(string.Format("F{0}", decimals));
            }

            // Text that is not a number is returned unchanged.
            return value;
        }

        public double ConvertFromDisplayValue(double displayValue)
        {
            // Divides by the factor, so a display value of 1500 with factor 1000 gives back 1.5.
            return displayValue / conversionFactor;
        }

        readonly double conversionFactor;
        readonly double decimals;
    }
}
