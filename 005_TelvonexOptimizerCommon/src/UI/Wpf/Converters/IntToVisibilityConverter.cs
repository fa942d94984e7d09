using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Telvonex.OptimizerCommon.UI.Wpf.Converters
{
    public class IntToVisibilityConverter : IValueConverter
    {
        public IntToVisibilityConverter()
        {
            FalseValue = Visibility.Hidden;
            TrueValue = Visibility.Visible;
            Operator = NumericConverterOperators.Equals;
            NumberToCompare = 0;
        }

        /// <summary>
        /// Type of numeric comparison that will be evaluated to determine visibility
        /// </summary>
        public NumericConverterOperators Operator { get; set; }
        /// <summary>
        /// Number to compare against
        /// </summary>
        public int NumberToCompare { get; set; }
        /// <summary>
        /// Visibility to be used when value is true
        /// </summary>
        public Visibility TrueValue { get; set; }
        /// <summary>
        /// Visibility to be used when value is false
        /// </summary>
        public Visibility FalseValue { get; set; }

        /// <summary>
        /// Used when converting
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is int == false)
            {
                return DependencyProperty.UnsetValue;
            }

            switch (Operator)
            {
                case (NumericConverterOperators.Equals):
                    return (int)value == NumberToCompare ? TrueValue : FalseValue;
                case (NumericConverterOperators.GreaterThanOrEquals):
                    return (int)value >= NumberToCompare ? TrueValue : FalseValue;
                case (NumericConverterOperators.GreaterThan):
                    return (int)value > NumberToCompare ? TrueValue : FalseValue;
                case (NumericConverterOperators.LessThanOrEquals):
                    return (int)value <= NumberToCompare ? TrueValue : FalseValue;
                case (NumericConverterOperators.LessThan):
                    return (int)value < NumberToCompare ? TrueValue : FalseValue;
            }

            return DependencyProperty.UnsetValue;
        }

        /// <summary>
        /// Not intended to be used
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
