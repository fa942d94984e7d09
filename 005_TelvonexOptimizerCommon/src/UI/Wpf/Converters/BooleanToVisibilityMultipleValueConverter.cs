/*
 * A multi-binding converter that returns TrueValue only when every bound value is a true bool, and
 * FalseValue otherwise.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace Telvonex.OptimizerCommon.UI.Wpf.Converters
{
    public class BooleanToVisibilityMultipleValueConverter : IMultiValueConverter
    {
        public BooleanToVisibilityMultipleValueConverter()
        {
            FalseValue = Visibility.Hidden;
            TrueValue = Visibility.Visible;
        }

        public Visibility TrueValue { get; set; }
        public Visibility FalseValue { get; set; }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // This needs a Visibility target and at least one bool. For example, [true, null]
            // gives Hidden, because null fails the All test, while [null, "x"] gives UnsetValue.
            if (targetType == typeof(Visibility) && values.OfType<bool>().Any())
            {
                return values.All(x => x is bool && (bool)x)
                    ? TrueValue
                    : FalseValue;
            }

            return DependencyProperty.UnsetValue;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // This throws, so use the converter only in one-way multibindings.
            throw new NotImplementedException();
        }
    }
}
